/*
 * Implements a single-slot shared-memory mailbox. Put overwrites the start of the file and raises
 * the data-available event. Get waits for that event, copies out the same number of bytes, and
 * clears the event.
 */
using System;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.AvatarCommunication.SharedMemory;

namespace Tobii.AvatarCommunication.CommunicationApis
{
    internal class DataBuffer : DisposableBase, IDataBuffer
    {
        private IMemoryFile _file;

        public DataBuffer(IMemoryFileFactory fileFactory, string name, int maxLength)
        {
            _file = fileFactory.CreateBlocking(name, maxLength);
        }

        public bool Put(byte[] data, TimeSpan timeout)
        {
            // A lock timeout throws instead of returning false, so Put only ever returns true.
            if (!_file.Lock(timeout))
            {
                throw new TimeoutException("Timed out trying to get access to write to the shared memory");
            }
            try
            {
                _file.WriteFastBigByteArray(data, 0, data.Length);
            }
            finally
            {
                _file.Unlock();
                // The event is raised after unlocking, so a reader woken by it can take the lock.
                _file.SetDataAvailable(true);
            }
            return true;
        }

        public bool Get(byte[] data, TimeSpan timeout)
        {
            // Waiting for data that never arrives gives false, while a lock timeout after the data
            // is flagged throws.
            if (!_file.WaitForDataAvailable(timeout))
            {
                return false;
            }
            if (!_file.Lock(timeout))
            {
                throw new TimeoutException("Timed out trying to get access to read the shared memory");
            }
            try
            {
                _file.ReadFastBigByteArray(data, 0, data.Length);
            }
            finally
            {
                // The event is cleared while still locked, so it stays unset until the next Put.
                _file.SetDataAvailable(false);
                _file.Unlock();
            }
            return true;
        }
    }
}
