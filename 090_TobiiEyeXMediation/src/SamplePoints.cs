/*
 * Holds a thread-safe list of Vector2 samples in which every operation takes the same lock.
 * GetPoints returns a copy, so callers can iterate it without holding the lock.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Mediation
{
	public class SamplePoints
	{
		private readonly object _lock = new object();
		private readonly List<Vector2> _samplePoints = new List<Vector2>();

		public void AddPoint(Vector2 vec)
		{
			lock (_lock)
			{
				_samplePoints.Add(vec);
			}
		}

		public List<Vector2> GetPoints()
		{
			var returnList = new List<Vector2>();
			lock (_lock)
			{
				returnList.AddRange(_samplePoints);
			}

			return returnList;
		}

		public bool Any()
		{
			bool returnValue = false;
			lock (_lock)
			{
				returnValue = _samplePoints.Any();
			}
			return returnValue;
		}
	}
}
