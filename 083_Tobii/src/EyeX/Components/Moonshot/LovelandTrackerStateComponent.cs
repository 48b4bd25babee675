/*
 * Reports fixed tracker capabilities as a shared, MEF-exported competing state provider for
 * devices whose generation string starts with "eyexlite". The constructor pairs each of two
 * property paths with a lambda that always returns true.
 */
using System.ComponentModel.Composition;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.Components.Moonshot
{
	/// <summary>
	/// Component that provides information about the connected device.
	/// </summary>
	[Export(typeof(ICompetingStateProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class LovelandTrackerStateComponent : GenericTrackerStateComponentBase
	{
		[ImportingConstructor]
		public LovelandTrackerStateComponent([Import(typeof(IStateComponentManager))] IStateGetter stateGetter)
			: base(stateGetter)
		{
			// Each path goes into both the path list and the action map, using the same path text.
			_providesForPaths.Add(new PropertyPath("component.tracker.capabilities.serviceChannel"));
			_providesByAction.Add(new PropertyPath("component.tracker.capabilities.serviceChannel"), _ => ServiceChannel);

			_providesForPaths.Add(new PropertyPath("component.tracker.physical.isBuiltIn"));
			_providesByAction.Add(new PropertyPath("component.tracker.physical.isBuiltIn"), _ => IsBuiltIn);
		}


#pragma warning disable 108
		/// <summary>
		/// This property hides an inherited member of the same name, so that warning is suppressed.
		/// </summary>
		public bool ServiceChannel { get { return true; } }
#pragma warning restore 108
		public bool IsBuiltIn { get { return true; } }


		public override string HardwareType
		{
			get { return EyeTracking.HardwareType.EyeXLite; }
		}


		protected override bool HardwareIsProperType(DeviceDescriptor descriptor)
		{
			// Lowercasing makes the match case-insensitive, so "EyeXLite2" matches but "EyeX" does
			// not.
			return descriptor.DeviceInfo.Generation.ToLower().StartsWith("eyexlite");
		}
	}
}
