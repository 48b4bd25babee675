/*
 * Records mono 44.1 kHz audio from an input device into a WAV file named by a recording id.
 * StartRecording opens the capture device and the file writer, and each DataAvailable event
 * appends the captured bytes and flushes them. StopRecording asks the device to stop, and the
 * RecordingStopped handler then disposes both and calls the stored callback, so the callback runs
 * after the file is closed.
 */
using System;
using System.IO;
using NAudio.Wave;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Common.SoundCapture
{
    public class SoundRecorder : IRecorder
    {
        private bool _disposed;

        private WaveInEvent _waveSource;
        private WaveFileWriter _waveFile;
        /// <summary>
        /// Guards _waveFile because DataAvailable can fire on the capture thread while Dispose or
        /// the stop handler closes the writer.
        /// </summary>
        private readonly object _waveFileLock = new object();

        private Action _stoppedCallback;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void StartRecording(string recordingId)
        {
            // With no input device, _waveSource stays null, so a later StopRecording calls its
            // callback directly instead of waiting for RecordingStopped.
            if (WaveIn.DeviceCount <= 0)
            {
                Log.Warn("No device to record sound with");
                return;
            }

            Directory.CreateDirectory(Utilities.BaseAudioFileDirectoryName);

            _waveSource = new WaveInEvent
            {
                WaveFormat = new WaveFormat(44100, 1) //CD quality, huge transfer size
            };

            _waveSource.DataAvailable += WaveSourceDataAvailable;
            _waveSource.RecordingStopped += WaveSourceRecordingStopped;
            _waveFile = new WaveFileWriter(Utilities.GetAudioFilePath(recordingId), _waveSource.WaveFormat);
            _waveSource.StartRecording();
        }

        public void StopRecording(Action stoppedCallback)
        {
            _stoppedCallback = stoppedCallback;

            if (_waveSource != null)
            {
                _waveSource.StopRecording();
            }
            else
            {
                _stoppedCallback();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                if (_waveSource != null)
                {
                    _waveSource.Dispose();
                }

                lock (_waveFileLock)
                {
                    if (_waveFile != null)
                    {
                        _waveFile.Dispose();
                        _waveFile = null;
                    }
                }
            }

            _disposed = true;
        }


        private void WaveSourceDataAvailable(object sender, WaveInEventArgs e)
        {
            lock (_waveFileLock)
            {
                // A buffer that arrives after the writer was closed is dropped.
                if (_waveFile == null) return;

                _waveFile.Write(e.Buffer, 0, e.BytesRecorded);
                _waveFile.Flush();
            }
        }


        private void WaveSourceRecordingStopped(object sender, StoppedEventArgs e)
        {
            if (_waveSource != null)
            {
                _waveSource.Dispose();
                _waveSource = null;
            }
            lock (_waveFileLock)
            {
                if (_waveFile != null)
                {
                    _waveFile.Dispose();
                    _waveFile = null;
                }
            }

            if (_stoppedCallback != null) _stoppedCallback();
        }
    }
}
