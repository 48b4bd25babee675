/*
 * Two small fixed-size maps from a property name to its property. Each keeps eight primary slots
 * and creates an overflow list, searched linearly, only when a name finds no free primary slot.
 * PropertyMap picks one slot from the low three bits of the name's hash code. PropertyMap2 picks a
 * two-slot segment from the low two bits of the name's first character. Add in either map does not
 * check for a name already present.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Common.PropertyBag
{
	/// <summary>
	/// An efficient property map, that has faster name lookup than a dictionary, but less load factor.
	/// </summary>
	public class PropertyMap
	{
		private const int Buckets = 8;
		/// <summary>
		/// Keeps the low three bits of the hash, one of the eight slots; a hash of 0x2B gives slot
		/// 3.
		/// </summary>
		private const int HashMask = 7;

		private readonly IProperty[] _primaryItems = new IProperty[Buckets];
		private List<IProperty> _overflowItems;

		public void Add(IProperty property)
		{
			var hash = property.Name.GetHashCode() & HashMask;
			// An occupied slot sends the property to overflow, even when it holds the same name.
			if (_primaryItems[hash] != null)
			{
				if (_overflowItems == null)
				{
					_overflowItems = new List<IProperty>();
				}
				_overflowItems.Add(property);
				return;
			}

			_primaryItems[hash] = property;
		}

		public bool Contains(string propertyName)
		{
			IProperty ignoredProperty;
			return TryGet(out ignoredProperty, propertyName);
		}

		public bool TryGet(out IProperty property, string propertyName)
		{
			var hash = propertyName.GetHashCode() & HashMask;
			var candidate = _primaryItems[hash];
			if (candidate != null && candidate.Name == propertyName)
			{
				property = candidate;
				return true;
			}

			if (_overflowItems != null)
			{
				for (var i = 0; i < _overflowItems.Count; i++)
				{
					var item = _overflowItems[i];
					if (item.Name == propertyName)
					{
						property = item;
						return true;
					}
				}
			}

			property = null;
			return false;
		}

		public bool Remove(string propertyName)
		{
			var hash = propertyName.GetHashCode() & HashMask;
			if (_primaryItems[hash] != null && _primaryItems[hash].Name == propertyName)
			{
				// An overflow item with this hash is not moved into the freed slot; TryGet still
				// finds it because it searches the overflow list after any primary miss.
				_primaryItems[hash] = null;
				return true;
			}

			if (_overflowItems != null)
			{
				for (var i = 0; i < _overflowItems.Count; i++)
				{
					if (_overflowItems[i].Name == propertyName)
					{
						_overflowItems.RemoveAt(i);
						return true;
					}
				}
			}

			return false;
		}

		public IProperty[] GetProperties()
		{
			// The result lists primary items in slot order, followed by overflow items in
			// insertion order.
			var primaryItems = _primaryItems.Where(item => item != null);
			if (_overflowItems != null)
			{
				return primaryItems.Concat(_overflowItems).ToArray();
			}

			return primaryItems.ToArray();
		}
	}

	public class PropertyMap2
	{
		private const int SegmentCount = 4;
		private const int SegmentShift = 1;
		/// <summary>
		/// 1 &lt;&lt; 1 gives 2 slots per segment, so 4 segments hold 8 primary entries.
		/// </summary>
		private const int SlotsPerSegment = 1 << SegmentShift;
		private const int HashMask = SegmentCount - 1;

		private readonly IProperty[] _primaryItems = new IProperty[SegmentCount * SlotsPerSegment];
		private readonly int[] _counters = new int[SegmentCount];
		private List<IProperty> _overflowItems;
		private int _totalCount;

		public void Add(IProperty property)
		{
			// Counts every property, primary or overflow, so GetProperties can size its array
			// exactly.
			_totalCount++;
			// An empty name throws here; 'a' (97) & 3 selects segment 1.
			var segment = property.Name[0] & HashMask;
			if (_counters[segment] == SlotsPerSegment)
			{
				if (_overflowItems == null)
				{
					_overflowItems = new List<IProperty>();
				}
				_overflowItems.Add(property);
				return;
			}

			// Writes at segment * 2 + count, then increments; a second name in segment 1 lands at
			// index 3.
			_primaryItems[_counters[segment]++ + (segment << SegmentShift)] = property;
		}

		public bool Contains(string propertyName)
		{
			IProperty ignoredProperty;
			return TryGet(out ignoredProperty, propertyName);
		}

		public bool TryGet(out IProperty property, string propertyName)
		{
			var segment = propertyName[0] & HashMask;
			var baseIdx = segment << SegmentShift;
			for (int i = _counters[segment] + baseIdx, idx = baseIdx; idx < i; idx++)
			{
				if (_primaryItems[idx].Name == propertyName)
				{
					property = _primaryItems[idx];
					return true;
				}
			}

			if (_overflowItems != null)
			{
				for (var i = 0; i < _overflowItems.Count; i++)
				{
					var item = _overflowItems[i];
					if (item.Name == propertyName)
					{
						property = item;
						return true;
					}
				}
			}

			property = null;
			return false;
		}

		public bool Remove(string propertyName)
		{
			var segment = propertyName[0] & HashMask;
			var baseIdx = segment * SlotsPerSegment;
			for (int i = _counters[segment] + baseIdx, idx = baseIdx; idx < i; idx++)
			{
				if (_primaryItems[idx].Name == propertyName)
				{
					// Moves the segment's last used entry into the freed slot and shrinks the
					// count, so each segment's used slots stay packed at its start.
					_primaryItems[idx] = _primaryItems[i - 1];
					_counters[segment]--;
					_totalCount--;
					return true;
				}
			}

			if (_overflowItems != null)
			{
				for (var i = 0; i < _overflowItems.Count; i++)
				{
					if (_overflowItems[i].Name == propertyName)
					{
						_overflowItems.RemoveAt(i);
						_totalCount--;
						return true;
					}
				}
			}

			return false;
		}

		public IProperty[] GetProperties()
		{
			var properties = new IProperty[_totalCount];
			var idx = 0;
			for (var i = 0; i < SegmentCount; i++)
			{
				var baseIdx = i * SlotsPerSegment;
				var count = _counters[i] + baseIdx;
				while (baseIdx < count)
				{
					properties[idx++] = _primaryItems[baseIdx++];
				}
			}

			if (_overflowItems != null)
			{
				for (var i = 0; i < _overflowItems.Count; i++)
				{
					properties[idx++] = _overflowItems[i];
				}
			}

			return properties;
		}
	}
}
