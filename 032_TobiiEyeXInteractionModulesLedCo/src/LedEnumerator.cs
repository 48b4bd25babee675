/*
 * Flattens a set of devices into one LED list and answers mask queries with flat indices. An LED's
 * flat index is the total LED count of the devices before it plus its position within its own
 * device, and every query computes indices that way. LEDs are also grouped by id, so one id can
 * reach several LEDs. Enumerate methods are lazy iterators, while QueryLeds methods copy their
 * results into lists.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl.Device;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// Used to query the led management how many devices and leds exist.
    /// The LedEnumerator indexes them in a system specific manner
    ///
    /// see Leds and Devices
    /// </summary>
    internal sealed class LedEnumerator : ILedEnumerator
    {
        /// <summary>
        /// Only a starting capacity; the list grows past it as needed.
        /// </summary>
        private const int DefaultInitialLedListCapacity = 300;

        /// <summary>
        /// Maps each id to every LED carrying it, in flat index order.
        /// </summary>
        private readonly Dictionary<LedId, Led[]> _ledMap;

        public LedEnumerator(IEnumerable<ILedDevice> devices)
        {
            var deviceList = new List<ILedDevice>();
            var ledList = new List<Led>(DefaultInitialLedListCapacity);
            foreach(var device in devices)
            {
                deviceList.Add(device);
                ledList.AddRange(device.Leds);
            }

            Devices = deviceList;
            Leds = ledList;

            _ledMap = new Dictionary<LedId, Led[]>();
            // A repeated id grows that id's array by one copy. Example: ids X, Y, X give X mapped
            // to the first and third LEDs, and Y to the second.
            foreach(var led in Leds)
            {
                if(_ledMap.ContainsKey(led.Id))
                {
                    var items = _ledMap[led.Id];
                    var itemsLength = items.Length;

                    var newItems = new Led[itemsLength + 1];

                    Array.Copy(items, newItems, items.Length);

                    newItems[itemsLength] = led;
                    _ledMap[led.Id] = newItems;
                }
                else
                {
                    _ledMap.Add(led.Id, new[] {led});
                }
            }
        }

        public bool Contains(LedId key)
        {
            return _ledMap.ContainsKey(key);
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for an unknown id, so callers check
        /// Contains first.
        /// </summary>
        public IEnumerable<Led> this[LedId key] => _ledMap[key];
        public IReadOnlyList<ILedDevice> Devices { get; }

        /// <summary>
        /// The sequence of <see cref="Led"/> objects known to this instance of <see cref="LedEnumerator"/>.
        /// The list indexes them in a system specific manner so it can be used for traversal of all leds.
        /// </summary>
        public IReadOnlyList<Led> Leds { get; }

        /// <summary>
        /// A None device mask returns every index without consulting the predicate.
        /// </summary>
        public IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, QueryComparisonMethod deviceComparisonMethod = QueryComparisonMethod.Match)
        {
            var ledCount = Leds.Count;
            // Note the difference in behaviour
            if(deviceMask == LedDeviceProperty.None)
            {
                return SequenceFromRange(0, ledCount);
            }

            return EnumerableToList(ledCount, EnumerateQueryLeds(deviceMask, deviceComparisonMethod));
        }

        public IEnumerable<int> EnumerateQueryLeds(LedDeviceProperty deviceMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            // Running offset of the current device's first LED. Example: device A with 3 LEDs,
            // followed by a matching device B with 2, yields indices 3 and 4.
            var index = 0;
            var deviceMaskPredicate = comparisonMethod.ToPredicate(deviceMask);

            foreach(var device in Devices)
            {
                if(deviceMaskPredicate(device.Property))
                {
                    for(int i = 0; i < device.Leds.Count; i++)
                    {
                        yield return index + i;
                    }
                }

                // Added for every device, matched or not, so the indices of later devices stay
                // correct.
                index += device.Leds.Count;
            }
        }

        /// <summary>
        /// Unlike the device overload, a None mask is passed to the predicate as it is.
        /// </summary>
        public IReadOnlyList<int> QueryLeds(LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            var ledCount = Leds.Count;

            return EnumerableToList(ledCount, EnumerateQueryLeds(ledMask, comparisonMethod));
        }

        public IEnumerable<int> EnumerateQueryLeds(LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            var ledCount = Leds.Count;
            var ledMaskPredicate = comparisonMethod.ToPredicate(ledMask);

            for(int i = 0; i < ledCount; i++)
            {
                if(ledMaskPredicate(Leds[i].Properties))
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// A None mask on either side falls back to the single-mask query on the other side; when
        /// both are None, the first branch is taken.
        /// </summary>
        public IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            if(deviceMask == LedDeviceProperty.None)
            {
                return QueryLeds(ledMask, comparisonMethod);
            }

            if(ledMask == LedProperty.None)
            {
                return QueryLeds(deviceMask, comparisonMethod);
            }

            var count = Leds.Count;

            return EnumerableToList(count, EnumerateQueryLeds(deviceMask, ledMask, comparisonMethod));
        }

        /// <summary>
        /// Both masks use the same comparison method, and there is no None shortcut here, so
        /// results can differ from QueryLeds.
        /// </summary>
        public IEnumerable<int> EnumerateQueryLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match)
        {
            var index = 0;
            var deviceMaskPredicate = comparisonMethod.ToPredicate(deviceMask);
            var ledMaskPredicate = comparisonMethod.ToPredicate(ledMask);
            foreach(var device in Devices)
            {
                var ledCount = device.Leds.Count;
                if(deviceMaskPredicate(device.Property))
                {
                    for(int i = 0; i < ledCount; i++)
                    {
                        if(ledMaskPredicate(device.Leds[i].Properties))
                        {
                            yield return index + i;
                        }
                    }
                }

                index += ledCount;
            }
        }

        /// <summary>
        /// The capacity is the total LED count, the most any query can return.
        /// </summary>
        private static IReadOnlyList<int> EnumerableToList(int capacity, IEnumerable<int> enumerable)
        {
            var indexPool = new List<int>(capacity);
            indexPool.AddRange(enumerable);

            return indexPool;
        }

        /// <summary>
        /// With start 0, which its only caller passes, this gives 0 through end minus 1.
        /// </summary>
        private static IReadOnlyList<int> SequenceFromRange(int start, int end)
        {
            var sCount = end - start;

            var indexPool = new List<int>(sCount);
            for(var i = 0; i < sCount; i++)
            {
                indexPool.Add(i);
            }

            return indexPool;
        }
    }
}
