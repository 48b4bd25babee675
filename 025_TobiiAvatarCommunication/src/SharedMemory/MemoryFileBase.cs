/*
 * Wraps a named memory-mapped file with two views: an accessor for typed reads and writes at given
 * positions, and a stream for bulk copies from the start. CreateOrOpen lets every process using
 * the same name share one region. The lock and data-available methods are empty here, so this base
 * class gives no synchronization; subclasses override them.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.AvatarCommunication.SharedMemory
{
    internal class MemoryFileBase : DisposableBase, IMemoryFile
    { 
        /// <summary>
        /// This is appended to every kernel object name built here and in the blocking subclass.
        /// </summary>
        protected internal const string Salt = "BA625B8F-3CC9-4BFA-9AD6-A11FBD520A7A";

        protected string Name { get; }

        protected long MaxSize { get; }

        protected internal MemoryMappedViewAccessor DataRandomAccess { get; private set; }
        protected internal MemoryMappedViewStream DataStreamAccess { get; private set; }

        private MemoryMappedFile _dataMemoryMappedFile;

        public MemoryFileBase(string name, long maxSize)
        {
            try
            {
                Name = name;
                MaxSize = maxSize;
                var memName = Name + " data file " + Salt;
                // The first caller creates the region with MaxSize bytes, and later callers open
                // the existing one.
                _dataMemoryMappedFile = MemoryMappedFile.CreateOrOpen(memName, MaxSize);
                DataRandomAccess = _dataMemoryMappedFile.CreateViewAccessor();
                DataStreamAccess = _dataMemoryMappedFile.CreateViewStream();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        protected override void DisposeManagedResources()
        {
            // Both views are disposed before the mapping they were created from.
            DataRandomAccess?.Dispose();
            DataRandomAccess = null;
            DataStreamAccess?.Dispose();
            DataStreamAccess = null;
            _dataMemoryMappedFile?.Dispose();
            _dataMemoryMappedFile = null;
        }

        public virtual void SetDataAvailable(bool available)
        {
        }

        public virtual bool WaitForDataAvailable(TimeSpan timeout)
        {
            return true;
        }

        public virtual bool Lock(TimeSpan timeout)
        {
            return true;
        }

        public virtual void Unlock()
        {
        }

        public int ReadInt32(long position)
        {
            return DataRandomAccess.ReadInt32(position);
        }

        public void Read<T>(long position, out T structure) where T : struct
        {
            DataRandomAccess.Read(position, out structure);
        }

        public int ReadArray<T>(long position, T[] array, int offset, int count) where T : struct
        {
            return DataRandomAccess.ReadArray(position, array, offset, count);
        }

        public int ReadFastBigByteArray(byte[] byteArray, int offset, int bytesToRead)
        {
            // Bulk reads always start at byte 0 of the shared memory; offset applies only to
            // byteArray. After disposal this returns 0.
            DataStreamAccess?.Seek(0, SeekOrigin.Begin);
            return DataStreamAccess?.Read(byteArray, offset, bytesToRead) ?? 0;
        }

        public void Write(long position, int value)
        {
            DataRandomAccess.Write(position, value);
        }

        public void Write<T>(long position, ref T structure) where T : struct
        {
            DataRandomAccess.Write(position, ref structure);
        }

        public void WriteArray<T>(long position, T[] array, int offset, int count) where T : struct
        {
            DataRandomAccess.WriteArray(position, array, offset, count);
        }

        public void WriteFastBigByteArray(byte[] byteArray, int offset, int bytesToWrite)
        {
            // Like the read, this always writes from the start of the shared memory.
            DataStreamAccess?.Seek(0, SeekOrigin.Begin);
            DataStreamAccess?.Write(byteArray, offset, bytesToWrite);
        }
    }
}
