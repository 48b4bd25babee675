namespace Tobii.EyeX.Core.Nodes.Diagnostics {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Experience.Logging.Abstractions;

    /// <summary>
    /// Background writer that drains a queue of lines and appends them to one file. Writing happens
    /// on a pool thread only while IsWriting is true; lines queued while it is false stay in the
    /// queue until writing starts again.
    /// </summary>
    public class ThreadedFile {
        private readonly string _fileName;
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);
        private readonly ConcurrentQueue<string> _writeQueue;
        /// <summary>
        /// Plain bool shared between the caller and the writer loop, which reads it on another
        /// thread.
        /// </summary>
        private bool _isWriting;
        private int _generation;
        private readonly object _writerLock = new object();

        /// <summary>
        /// Creates a NewThreadedFileWriter writing to a specified file.
        /// Each message sent is appended on a new 
        /// line.
        /// </summary>
        /// <param name="fileName">The file name of the file to write to.</param>
        public ThreadedFile(string fileName) {
            _fileName = fileName;
            _writeQueue = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Gets or sets whether the writer should actually 
        /// write anything.
        /// </summary>
        public bool IsWriting {
            get => _isWriting;
            set {
                // Setting the same value twice does nothing, so a second true does not start a
                // second writer loop.
                if (_isWriting == value) return;

                _isWriting = value;
                // Turning writing off wakes the writer so the loop sees the false flag and exits
                // instead of staying blocked in WaitOne.
                if (value) { Interlocked.Increment(ref _generation); Run(); }
                else _waitHandle.Set();
            }
        }

        /// <summary>
        /// Async void: the caller cannot await it. Any exception from the writer, such as an IO
        /// failure, is swallowed here, ends the loop and sets IsWriting back to false.
        /// </summary>
        public async void Run() {
            var generation = _generation;
            this.LogInfo("Starting to read/write from file");
            try {
                await Task.Run(() => RunWriter(generation));
            } catch (Exception) {
                // writing stops so that it can be started again
                if (generation == _generation) _isWriting = false;
            }
        }

        /// <summary>
        /// Reads all of the written lines from the text file.
        /// </summary>
        /// <returns>An array of all the lines in the file.</returns>
        public IEnumerable<string> Read() {
            //This method should only read while it is not writing!
            if (IsWriting) return new string[] { };
            // Returns the file contents only when the writer is stopped, so reads never overlap an
            // append. Throws if the file does not exist yet.
            return File.ReadAllLines(_fileName);
        }

        /// <summary>
        /// Sends the message to the current file.
        /// </summary>
        /// <param name="message">The message which should be logged to the file</param>
        public void Write(string message) {
            // Enqueue before Set so the woken writer always finds the message.
            _writeQueue.Enqueue(message);
            _waitHandle.Set();
        }


        /// <summary>
        /// Implements the write behavior of the file writer.
        /// </summary>
        private void RunWriter(int generation) {
            // Each pass drains everything queued so far and appends it in one call. It then blocks
            // until Write or IsWriting wakes it.
            lock (_writerLock) {
                while (IsWriting && generation == _generation) {
                    var dataToWrite = new List<string>();
                    string peekResult;
                    while (_writeQueue.TryDequeue(out peekResult)) {
                        dataToWrite.Add(peekResult);
                    }

                    // Skips the file call when woken with an empty queue, for example by IsWriting
                    // being set to false.
                    if (dataToWrite.Count > 0)
                        File.AppendAllLines(_fileName, dataToWrite);
                    _waitHandle.WaitOne();
                }
            }
        }
    }
}
