/*
 * Asks the eye tracker to dump diagnostic images and log data, then receives them through a native
 * callback and writes them to disk for the support package. TryDumpFirmwareLog stores the tracker,
 * token, reporter and step in fields and creates a completion source. ReceiveDiagnosticCallback
 * later reads those fields, parses the buffer with Parse, writes each entry and completes the
 * task. Because this state lives in instance fields, each instance handles one dump at a time.
 * Failures are reported as warnings and make the task result false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;
using Tobii.EyeX.Troubleshoot.Services;
using Tobii.EyeX.Troubleshoot.Utils;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.Troubleshoot.StreamEngine
{
    internal class FirmwareLogDumper
    {
        private const int NumOfImages = 5;
        public const string ImageFolder = "EyeData";
        private IEyeTracker _eyeTracker;
        private TaskCompletionSource<bool> _tcs;
        private CancellationToken _cancellationToken;
        private IReporter _reporter;
        private ScanningSteps _scanningStep;

        /// <summary>
        /// Interop errors and a TobiiApiException return an already completed false task. Otherwise
        /// the returned task completes only when the callback sets a result.
        /// </summary>
        public Task<bool> TryDumpFirmwareLog(IEyeTracker eyeTracker, CancellationToken cancellationToken, IReporter reporter, ScanningSteps scanningStep)
        {
            this._eyeTracker = eyeTracker;
            this._cancellationToken = cancellationToken;
            _reporter = reporter;
            this._scanningStep = scanningStep;
            _tcs = new TaskCompletionSource<bool>();
            try
            {
                var result = InternalInterop.tobii_diagnostics_dump_images(_eyeTracker.Context, NumOfImages, 1);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, string.Format("Failed to dump firmware log with error code {0}", result), null));
                    return Task.FromResult<bool>(false);
                }
                // The fixed one-second pause sits between requesting the dump and reading it back,
                // and it blocks the calling thread.
                Thread.Sleep(1000);//might give the eye-tracker some time to dump diagnostics

                result = InternalInterop.tobii_diagnostics_get_data(_eyeTracker.Context, NumOfImages, ReceiveDiagnosticCallback);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, string.Format("Failed to dump firmware log with error code {0}", result), null));
                    return Task.FromResult<bool>(false);
                }
            }
            catch (TobiiApiException ex)
            {
                _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, "Exception when calling GetDiagnosticData: "+ex.Message, null));
                return Task.FromResult<bool>(false);
            }
            return _tcs.Task;
        }

        /// <summary>
        /// Called by native code with a pointer and a byte count. The bytes are copied into a
        /// managed array first, so the pointer is not used after Marshal.Copy. Entries written
        /// before a cancel or a parse error stay on disk.
        /// </summary>
        private void ReceiveDiagnosticCallback(IntPtr data, IntPtr size)
        {
            try
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    _tcs.TrySetResult(false);
                    return;
                }
                // A size too large to allocate raises OutOfMemoryException, which is reported
                // below as likely corrupted data.
                byte[] receivedBytes = new byte[(int)size];
                Marshal.Copy(data, receivedBytes, 0, (int)size);
                var entries = Parse(receivedBytes);

                // Image entries are collected in a fresh temp folder; deleting it first keeps
                // images from an earlier run out of the package.
                var tempFolder = Path.Combine(Path.GetTempPath(), "TobiiEyeDataImages");
                if (Directory.Exists(tempFolder))
                {
                    Directory.Delete(tempFolder, true);//Remove old images
                }


                foreach (var tuple in entries)
                {
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _tcs.TrySetResult(false);
                        return;
                    }
                    // Each name must resolve inside its target folder: .pgm names are checked
                    // against the temp folder and all others against the log folder. Empty names
                    // and names that escape their folder are reported and skipped.
                    if (string.IsNullOrEmpty(tuple.Item1) ||
                        !IsInsideFolder(tuple.Item1.EndsWith(".pgm") ? tempFolder : FilePathUtil.GetLogFilePath(), tuple.Item1))
                    {
                        _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, string.Format("Skipped diagnostic entry with invalid file name \"{0}\"", tuple.Item1), null));
                        continue;
                    }
                    if (tuple.Item1.EndsWith(".pgm"))
                    {
                        if (!Directory.Exists(tempFolder))
                        {
                            Directory.CreateDirectory(tempFolder);
                        }
                        // Image content is written as text from the ASCII-decoded bytes and
                        // packaged as a whole folder below; other files are added to
                        // Packager.Files one by one.
                        File.WriteAllText(Path.Combine(tempFolder, tuple.Item1), tuple.Item2);
                    }
                    else
                    {
                        if (!Directory.Exists(FilePathUtil.GetLogFilePath()))
                        {
                            Directory.CreateDirectory(FilePathUtil.GetLogFilePath());
                        }
                        var fileName = Path.Combine(FilePathUtil.GetLogFilePath(), tuple.Item1);
                        File.WriteAllText(fileName, tuple.Item2);
                        Packager.Files.Add(fileName);
                    }
                }

                if (Directory.Exists(tempFolder))
                {
                    Packager.AddFolder(tempFolder, new List<string>{"*.*"}, ImageFolder, true, 0, DateTime.Now.AddHours(-48)); //Add images if found
                }
                _tcs.TrySetResult(true);
            }
            catch (OutOfMemoryException ex)
            {
                _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, string.Format("Not enough memory to hold the reported amount of the diagnostic information. Data corruption? {0}", ex), null));
                _tcs.TrySetResult(false);
            }
            catch (Exception ex)
            {
                _reporter.ReportProgress(new ProgressInfo(_scanningStep, ProgressInfoType.Warning, string.Format("Failed to read log file. Data corruption? {0}", ex), null));
                _tcs.TrySetResult(false);
            }

        }

        /// <summary>
        /// Lazily yields (name, content) pairs from a run of entries, each made of a 255-byte name
        /// field, two 4-byte counts and a content block. Because this is an iterator, an
        /// InvalidDataException surfaces inside the caller's foreach, after earlier entries have
        /// already been handled.
        /// </summary>
        private IEnumerable<Tuple<string, string>> Parse(byte[] data)
        {
            var cur = 0;
            byte[] name = new byte[255];
            while (cur < data.Length-1)
            {
                // Example: a 300-byte buffer fits one 263-byte header at offset 0. If that entry's
                // content ends before the last byte, the loop continues, and this check throws
                // because fewer than 263 bytes remain.
                if (data.Length - cur < 255 + 8)
                {
                    throw new InvalidDataException("Diagnostic data ends inside an entry header");
                }
                Array.Copy(data, cur, name, 0, 255);
                cur += 255;   

                for (int i = 0; i < name.Length; i++)
                {
                    // The name bytes are XORed with a fixed constant in place before decoding; the
                    // content bytes below use a different constant.
                    name[i] = (byte) (name[i] ^ 219);
                }

                // Reversing the four bytes in place flips their order before BitConverter reads
                // them, so on a little-endian machine the count is read as big-endian. This also
                // changes the caller's buffer.
                Array.Reverse(data, cur, 4);
                var nameLength = (int)BitConverter.ToUInt32(data, cur);
                cur += 4;

                Array.Reverse(data, cur, 4);
                var fileLength = BitConverter.ToUInt32(data, cur);
                cur += 4;

                // The first count must be non-negative and fit in the bytes after the header; it
                // sets how many bytes are copied as the entry's content.
                if (nameLength < 0 || nameLength > data.Length - cur)
                {
                    throw new InvalidDataException("Diagnostic entry length exceeds the received data");
                }

                byte[] fileBytes = new byte[nameLength];
                Array.Copy(data, cur, fileBytes, 0, nameLength);
                cur += nameLength;

                for (int i = 0; i < fileBytes.Length; i++)
                {
                    fileBytes[i] = (byte)(fileBytes[i] ^ 196);
                }
                // The name is cut at its first NUL, since the fixed 255-byte field can be longer
                // than the name; the content is decoded as ASCII.
                yield return Tuple.Create(FixMarshalledStringLength((Encoding.ASCII.GetString(name, 0, name.Length))), Encoding.ASCII.GetString(fileBytes, 0, fileBytes.Length));
            }
        }

        /// <summary>
        /// This method returns what is in-front of the first occurence of '\0' in the 
        /// string
        /// http://stackoverflow.com/questions/640028/how-do-i-fix-the-length-of-a-marshalled-string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            // Returns true only for a path strictly below folder. With folder C:\logs, "a.txt"
            // gives C:\logs\a.txt and passes, while "..\a.txt" becomes C:\a.txt and an absolute
            // name replaces the base, so both fail. An empty name resolves to the base itself and
            // fails the length test, and the trailing separator keeps C:\logs2 from matching.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static string FixMarshalledStringLength(string text)
        {
            int index = text.IndexOf('\0');

            if (index < 0)
            {
                return text;
            }
            return text.Substring(0, index);
        }
    }
}
