/*
 * Implements a first-in, first-out queue of JSON-serialized commands inside a 32768-byte shared
 * memory file, so that separate processes opening the same name share one queue. The first four
 * bytes hold the item count. A fixed table of 1024 offset/length entries follows, and the UTF-8
 * payloads are packed back to back after it. Enqueue and Dequeue each take the file's lock for
 * their whole read-modify-write, and the finally blocks release it on every exit path. Dequeue
 * compacts the remaining payloads and entries to the front, so new items always go after the last
 * entry.
 */
using Tobii.AvatarCommunication.SharedMemory;
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Text;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.AvatarCommunication.Commands;

namespace Tobii.AvatarCommunication.CommunicationApis
{
    internal class CommandQueue : DisposableBase, ICommandQueue
    {
        const int MaxBufferSize = 32768;
        const int MaxItems = 1024;

        const int ItemInfoAreaStartOffset = sizeof(int);
        /// <summary>
        /// The payload area starts after the count and the full table: 4 + 1024 × 8 = 8196 bytes,
        /// which leaves 24572 bytes for payloads.
        /// </summary>
        static readonly int ItemsDataAreaStartOffset = sizeof(int) + MaxItems * Marshal.SizeOf<ItemInfo>();

        /// <summary>
        /// This is the table entry marshalled directly to and from shared memory, so its field
        /// order fixes the byte layout.
        /// </summary>
        struct ItemInfo
        {
            public int offset;
            public int length;
        }

        private IMemoryFile _file;

        public CommandQueue(IMemoryFileFactory fileFactory, string name)
        {
            _file = fileFactory.CreateBlocking(name, MaxBufferSize);
        }

        private int ItemCount
        {
            get
            {
                return _file.ReadInt32(0);
            }
            set
            {
                _file.Write(0, value);
            }
        }

        private ItemInfo ReadItemData(int number)
        {
            _file.Read<ItemInfo>(ItemInfoAreaStartOffset + number * Marshal.SizeOf<ItemInfo>(), out ItemInfo item);
            return item;
        }

        private static bool IsWithinDataArea(ItemInfo item)
        {
            // This rejects entries that start inside the header or run past the end. Comparing
            // length against MaxBufferSize - offset avoids overflowing offset + length.
            return item.offset >= ItemsDataAreaStartOffset && item.length >= 0
                && item.length <= MaxBufferSize - item.offset;
        }

        private void WriteItemData(int number, ItemInfo item)
        {
            _file.Write(ItemInfoAreaStartOffset + number * Marshal.SizeOf<ItemInfo>(), ref item);
        }

        public bool Enqueue(Command command, TimeSpan timeout)
        {
            var buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command));
            if (!_file.Lock(timeout))
                return false;
            try
            {
                var count = ItemCount;
                // A negative count read from shared memory is treated as an empty queue.
                if (count < 0) count = 0;
                if (count >= MaxItems)
                    return false;
                var offset = ItemsDataAreaStartOffset;
                if (count > 0)
                {
                    var item = ReadItemData(count - 1);
                    // The new payload goes right after the last one. Max keeps it from landing
                    // inside the header if that entry points too low.
                    offset = Math.Max(item.offset + item.length, ItemsDataAreaStartOffset);
                }
                // A full table or too little space returns false. The finally block still unlocks.
                if (buffer.Length > MaxBufferSize - offset)
                    return false;
                _file.WriteArray(offset, buffer, 0, buffer.Length);
                WriteItemData(count, new ItemInfo { offset = offset, length = buffer.Length });
                // The count is raised only after the payload and its entry are written.
                ItemCount = count + 1;
            }
            finally
            {
                _file.Unlock();
            }
            return true;
        }

        public Command Dequeue(TimeSpan timeout)
        {
            if (!_file.Lock(timeout))
                return null;
            try
            {
                var count = ItemCount;
                if (count <= 0)
                    return null;
                // Counts above the table size are clamped so the loops stay inside the table.
                if (count > MaxItems)
                    count = MaxItems;
                var itemInfos = new ItemInfo[MaxItems];
                _file.ReadArray(ItemInfoAreaStartOffset, itemInfos, 0, MaxItems);
                for (var i = 0; i < count; i++)
                {
                    // A single out-of-range entry empties the whole queue instead of reading bad
                    // memory.
                    if (!IsWithinDataArea(itemInfos[i]))
                    {
                        ItemCount = 0;
                        return null;
                    }
                }
                var firstItemInfo = itemInfos[0];
                var commandInJson = new byte[firstItemInfo.length];
                _file.ReadArray(firstItemInfo.offset, commandInJson, 0, firstItemInfo.length);
                // With items at 8196 (length 10) and 8206 (length 20), the second one moves to
                // 8196 and its entry is updated to offset 8196.
                if (count > 1)
                {
                    var copyPosition = ItemsDataAreaStartOffset;
                    for (var i = 1; i < count; i++)
                    {
                        var b = new byte[itemInfos[i].length];
                        _file.ReadArray(itemInfos[i].offset, b, 0, b.Length);
                        _file.WriteArray(copyPosition, b, 0, b.Length);
                        itemInfos[i].offset = copyPosition;
                        copyPosition += b.Length;
                    }
                    // This shifts entries 1..1023 into slots 0..1022. The last slot keeps stale
                    // data beyond the new count.
                    _file.WriteArray(ItemInfoAreaStartOffset, itemInfos, 1, itemInfos.Length - 1);
                }
                ItemCount = count - 1;
                // The item is already removed at this point, so a deserialization exception loses
                // it.
                return JsonConvert.DeserializeObject<Command>(Encoding.UTF8.GetString(commandInJson));
            }
            finally
            {
                _file.Unlock();
            }
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _file?.Dispose();
            _file = null;
        }
    }
}
