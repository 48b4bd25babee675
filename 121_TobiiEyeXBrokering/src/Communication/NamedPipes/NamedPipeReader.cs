/*
 * Splits a named pipe's byte stream into length-prefixed messages and passes each to a callback.
 * Run loops while the pipe is connected and not cancelled, calling TryReadMessages, which reads
 * frames until the pipe reports the end of its current message, then hands every frame in order to
 * onMessageReceived. An exception that escapes, including a negative frame size or a callback
 * failure, makes Run disconnect the pipe and return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Communication.NamedPipes
{
    /// <summary>
    /// Reader instance that allows to read messages from a stream.
    /// </summary>
    internal sealed class NamedPipeReader
    {
        /// <summary>
        /// Upper bound for both the read buffer and each read call.
        /// </summary>
        private const int ReadChunkSize = 4096;

        private readonly NamedPipe _pipe;

        /// <summary>
        /// Initializes an instance of <see cref="NamedPipeReader"/>.
        /// </summary>
        /// <param name="pipe">Pipe to be read.</param>
        public NamedPipeReader(NamedPipe pipe)
        {
            _pipe = pipe;
        }

        /// <summary>
        /// Reads the <see cref="NamedPipe"/>.
        /// </summary>
        /// <param name="onMessageReceived">Action to call when message is received.</param>
        public void Run(Action<Stream> onMessageReceived)
        {
            // A false result from TryReadMessages delivers nothing and the loop simply tries
            // again.
            while (_pipe.IsConnected && !_pipe.CancellationToken.IsCancellationRequested)
            {
                try
                {
                    List<Stream> messages; 
                    if (TryReadMessages(out messages))
                    {
                        foreach (Stream message in messages)
                        {
                            onMessageReceived(message);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.LogDebug("Exception while reading pipe: " + e.Message);
                    // A read or callback failure ends this reader for good after disconnecting the
                    // pipe.
                    Disconnect();
                    return;
                }
            }
        }

        /// <summary>
        /// Disconnects the underlying <see cref="NamedPipe"/>.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                // Disconnect errors are only logged, since the reader is already exiting.
                if (_pipe.IsConnected)
                {
                    _pipe.Stream.Disconnect();
                }
            }
            catch (Exception e)
            {
                this.LogDebug("Exception while disconnecting pipe: " + e.Message);
            }
        }

        /// <summary>
        /// Tries to read the current buffer as a collection of message streams.
        /// </summary>
        /// <param name="messages">Messages available.</param>
        /// <returns>True if a complete message could be read, false otherwise.</returns>
        private bool TryReadMessages(out List<Stream> messages)
        {
            messages = new List<Stream>();
            while (_pipe.IsConnected)
            {
                try
                {
                    // Read message size
                    int messageSize;
                    // Each frame starts with a four-byte little-endian Int32 size as BinaryReader
                    // reads it; the reader is left undisposed because disposing it would close the
                    // pipe stream.
                    var reader = new BinaryReader(_pipe.Stream);
                    try
                    {
                        messageSize = reader.ReadInt32();
                    }
                    catch (EndOfStreamException)
                    {
                        // The stream ended before a full size was available.
                        return false;
                    }

                    if (messageSize < 0)
                    {
                        // The InvalidDataException clause below rethrows this so it reaches Run,
                        // which disconnects.
                        throw new InvalidDataException("Invalid message size: " + messageSize);
                    }

                    var message = new MemoryStream();
                    // The buffer is no larger than needed: a 10000-byte frame is read as 4096,
                    // 4096 and 1808 bytes, and a size of 0 skips the loop and yields an empty
                    // message.
                    byte[] buffer = new byte[Math.Min(messageSize, ReadChunkSize)];
                    int remaining = messageSize;
                    while (remaining > 0)
                    {
                        var readTask = _pipe.Stream.ReadAsync(buffer, 0, Math.Min(buffer.Length, remaining), _pipe.CancellationToken);
                        // Waiting on the pipe's token means a cancellation interrupts a blocked
                        // read by throwing, which the general catch turns into false.
                        readTask.Wait(_pipe.CancellationToken);
                        int read = readTask.Result;
                        if (read <= 0)
                        {
                            break;
                        }

                        message.Write(buffer, 0, read);
                        remaining -= read;

                        // Stops when the pipe marks its current message finished before the
                        // declared size arrived; the shorter frame is still added.
                        if (remaining > 0 && _pipe.Stream.IsMessageComplete)
                        {
                            break;
                        }
                    }

                    message.Position = 0;
                    messages.Add(message);

                    // One pipe message can hold several frames; this returns once it is complete,
                    // otherwise the next frame is read into the same list.
                    if (_pipe.Stream.IsMessageComplete)
                    {
                        return true;
                    }
                }
                catch (InvalidDataException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Other failures end this attempt with false, and Run tries again while the
                    // pipe stays connected.
                    this.LogDebug("Exception while reading message: " + e.Message);
                    return false;
                }
            }

            return false;
        }
    }
}
