using System;

namespace Tobii.EyeX.Config
{
	/// <summary>
	/// Class representing a physical monitors' unique instance id. Must be initialized with a non-empty string.
	/// </summary>
	public class PhysicalMonitorInstanceId
	{
		readonly Lazy<bool> _isImpersonated;

		/// <summary>
		/// Creates a PhysicalMonitorInstanceId with the specified instance id.
		/// </summary>
		/// <param name="monitorDeviceInstanceId">a unique string defining the instance id of the physical monitor</param>
		/// <exception cref="ArgumentNullException">if monitorDeviceInstanceId is null or an empty string</exception>
		public PhysicalMonitorInstanceId( string monitorDeviceInstanceId )
		{
			// An empty string is rejected with ArgumentNullException too, so InstanceId is never
			// null or empty.
			if( string.IsNullOrEmpty( monitorDeviceInstanceId ) )
				throw new ArgumentNullException( nameof( monitorDeviceInstanceId ) );

			InstanceId = monitorDeviceInstanceId;
			// Lazy evaluation is possible because InstanceId never changes after construction. The
			// match against the marker string is exact and case-sensitive.
			_isImpersonated = new Lazy<bool>( () => InstanceId.Equals( "IMPERSONATED_MONITOR_ID" ) );
		}

		public string InstanceId { get; }
		public bool IsImpersonated => _isImpersonated.Value;

		/// <summary>
		/// Compares instance ids for equality. Instance ids must be equal for the two ids to be considered equal
		/// </summary>
		/// <param name="obj">Another object to test for equality</param>
		/// <returns>true if equal, false otherwise</returns>
		public override bool Equals( object obj )
		{
			var physicalMonitorInstanceId = obj as PhysicalMonitorInstanceId;
			if( physicalMonitorInstanceId == null )
				return false;

			// The comparison is ordinal and case-sensitive. It is consistent with GetHashCode,
			// which hashes the same string.
			return string.Equals( InstanceId, physicalMonitorInstanceId.InstanceId, StringComparison.Ordinal );
		}

		/// <summary>
		/// Gets a hashcode that represents the instance of this PhysicalMonitorId. See <see cref="Object.GetHashCode" />
		/// </summary>
		/// <returns>the hashcode for this object</returns>
		public override int GetHashCode()
		{
			return InstanceId.GetHashCode();
		}

		/// <summary>
		/// Returns the instance identifier a string.
		/// </summary>
		/// <returns>the instance identifier a string</returns>
		public override string ToString()
		{
			return InstanceId;
		}
	}
}
