/*
 * Represents one eye tracker, identified by an integer id, by reading and writing state values
 * whose paths all start with that id in braces. The constructor declares the paths the component
 * depends on and the composed path it provides. ResolveDependencies asks the component manager to
 * resolve the component, then caches the device URI and stream capabilities, and subscribes to
 * changes in plug-in state, validity, primary tracking space, profile mapping data and gaze
 * validation status. Availability is Available only while the tracker is both plugged in and
 * valid. Most other properties read the current state value on every access instead of caching it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Text;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	internal class TrackerComponent : ITrackerComponent
	{
		/// <summary>
		/// Holds the state subscriptions made in ResolveDependencies; UnResolve clears it, which
		/// disposes and removes them while keeping the composite usable for the next resolve.
		/// </summary>
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		private readonly IStateComponentManager _stateComponentManager;
		private readonly IStateManager _stateManager;
        /// <summary>
        /// Results of the most recent Resolve call; stays null until ResolveDependencies has tried
        /// to resolve at least once.
        /// </summary>
        private IEnumerable<IStateComponentResolveResult> _details;

        /// <summary>
        /// Backing field for the primary screen component; ResolveDependencies sets it directly so
        /// the initial value raises no PrimaryTrackingSpaceChanged event.
        /// </summary>
        private ITrackerScreenComponent _primaryTrackerScreenComponent;
	    private UserProfileMappingData _userProfileMappingData;

		public TrackerComponent(int id, IStateComponentManager stateComponentManager, IStateManager stateManager)
		{
			_stateComponentManager = stateComponentManager;
			_stateManager = stateManager;
			Id = id;
			// Stays NotAvailable until a successful resolve evaluates plug-in state and validity.
			Availability = AvailabilityStatus.NotAvailable;

			// Every dependency path is prefixed with the tracker id, e.g. id 3 gives
			// "{3}.component.tracker.lowlevel.url".
			NeedsPaths = new List<PropertyPath>
			{
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.url")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.model")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.generation")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.firmwareVersion")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.streamTypeIds")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.integrationType")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.platformType")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.eyeTrackerInfo")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.lowlevel.isXConfigWritable")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.platform.hardwareType")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.physical.isBuiltIn")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.physical.isPluggedIn")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.signal.power.setState")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.validation.isValid")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.validation.errors")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.trackingSpaces.primary.validationStatus")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.trackingSpaces.primary.trackingSpaceComponent")),
	            ((PropertyPath) ("{" + id.ToString() + "}.component.tracker.trackingSpaces.profile.mappingData")),
				((PropertyPath) ("{" + id.ToString() + "}.component.tracker.capabilities.streams.gaze.validationStatus"))
			};
			// The single composed path this component supplies, e.g.
			// "{3}.component.composed.tracker" for id 3.
			ComponentForPaths = new HashSet<PropertyPath> { "{" + id.ToString() + "}.component.composed.tracker" };

            // Built once and stored, so every resolve subscribes the same delegate; the previous
            // status is captured before overwriting so the event receives (new, previous).
            GazeValidationStatusChangedHandler = configurationStatus =>
            {
                var prev = GazeTrackingValidationStatus;
                GazeTrackingValidationStatus = configurationStatus;
                GazeTrackingValidationStatusChanged?.Invoke(configurationStatus, prev);
            };
		}

		public IEnumerable<PropertyPath> NeedsPaths { get; }
		public IEnumerable<PropertyPath> ComponentForPaths { get; }

		/// <summary>
		/// Builds a tracking-space geometry identifier from the tracker URI and the primary
		/// screen's instance id, fetches that geometry state and reads its Rotation leaf, blocking
		/// on the result.
		/// </summary>
		public MonitorRotation GetRotation()
		{
			if (PrimaryTrackerScreenComponent == null)
			{
				// With no primary screen component there is no geometry to look up, so the enum's
				// default value is returned.
				return default(MonitorRotation);
			}

			var physicalId = Uri;
			var stableId = PrimaryTrackerScreenComponent.ScreenInformation.InstanceId;

			var trackingSpaceGeometryIdentifier = new TrackingSpaceGeometryIdentifier(physicalId, stableId.InstanceId, null);
			var trackingSpaceGeometryPath = SelectedMonitorProvider.TrackingSpaceGeometriesPath.AddParameterRoot(trackingSpaceGeometryIdentifier.ToString());
			var geometryBag = _stateComponentManager.GetState(trackingSpaceGeometryPath).Result;

			// A missing geometry bag makes rotation null through the null-conditional, while a
			// missing Rotation leaf falls back to Rotate0.
			int? rotation = geometryBag?.GetValueOrFallback(trackingSpaceGeometryPath.AddLeaf("Rotation"), (int) MonitorRotation.Rotate0);
			if (rotation == null)
			{
				return MonitorRotation.Rotate0;
			}

			// A stored value that is not a defined MonitorRotation, such as 7, also yields
			// Rotate0.
			return Enum.IsDefined(typeof (MonitorRotation), rotation) ? (MonitorRotation) rotation : MonitorRotation.Rotate0;
		}

		/// <summary>
		/// Idempotent: once resolved it returns true at once, so SetIsActive and SetIsInactive can
		/// call it every time without subscribing twice.
		/// </summary>
		public bool ResolveDependencies()
		{
			if (IsResolved)
			{
				return true;
			}

			// On failure _details still holds the resolve results, which GetFirstResolveError and
			// GetResolveDetailsAsString report.
			if (!_stateComponentManager.Resolve(this, out _details))
			{
				return false;
			}

			// The URL state must parse as an absolute URI, otherwise the Uri constructor throws
			// and the component is left unresolved.
			Uri = new Uri(_stateComponentManager.GetStateValue<string>("{" + Id + "}.component.tracker.lowlevel.url"));

			// The stream list is materialized once so the seven capability checks below do not
			// re-read state each time.
			var streamTypeIds = SupportedStreamTypes.ToList();
			HasGaze = streamTypeIds.Contains(StreamTypeId.Gaze);
			HasPresence = streamTypeIds.Contains(StreamTypeId.Presence);
			HasHeadPose = streamTypeIds.Contains(StreamTypeId.HeadPose);
			HasLowFreqHeadPosition = streamTypeIds.Contains(StreamTypeId.LowFreqHeadPosition);
			HasLowFreqHeadRotation = streamTypeIds.Contains(StreamTypeId.LowFreqHeadRotation);
			HasMultipleFaces = streamTypeIds.Contains(StreamTypeId.MultipleFaces);
			HasFaceId = streamTypeIds.Contains(StreamTypeId.FaceId);

			_stateManager.CreateSimpleStateChangedObservable<bool>("{" + Id + "}.component.tracker.physical.isPluggedIn")
				.Subscribe(HandlePluggedInChanged)
				.AddToDisposable(_disposables);
			_stateManager.CreateSimpleStateChangedObservable<bool>("{" + Id + "}.component.tracker.validation.isValid")
				.Subscribe(HandleIsValidChanged)
				.AddToDisposable(_disposables);

			// The current value is read first and the subscription then routes later changes
			// through the property setter, which raises the change event.
			_primaryTrackerScreenComponent = _stateManager.GetStateValue<TrackerScreenComponent>("{" + Id + "}.component.tracker.trackingSpaces.primary.trackingSpaceComponent");
			_stateManager.CreateSimpleStateChangedObservable<TrackerScreenComponent>("{" + Id + "}.component.tracker.trackingSpaces.primary.trackingSpaceComponent")
				.Subscribe(comp => PrimaryTrackerScreenComponent = comp)
				.AddToDisposable(_disposables);

		    _userProfileMappingData = _stateManager.GetStateValue<UserProfileMappingData>("{" + Id + "}.component.tracker.trackingSpaces.profile.mappingData");
		    _stateManager.CreateSimpleStateChangedObservable<UserProfileMappingData>("{" + Id + "}.component.tracker.trackingSpaces.profile.mappingData")
		        .Subscribe(data => this.UserProfileMappingData = data)
		        .AddToDisposable(_disposables);

			GazeTrackingValidationStatus = _stateManager.GetStateValue<ConfigurationStatus>("{" + Id + "}.component.tracker.capabilities.streams.gaze.validationStatus");
			_stateManager.CreateSimpleStateChangedObservable<ConfigurationStatus>("{" + Id + "}.component.tracker.capabilities.streams.gaze.validationStatus")
				.Subscribe(GazeValidationStatusChangedHandler)
				.AddToDisposable(_disposables);

			// IsResolved must be set before UpdateAvailability because IsValid returns false while
			// unresolved; in the other order Availability would stay NotAvailable.
			IsResolved = true;
			UpdateAvailability(IsPluggedIn, IsValid);
			return true;
		}

		private Action<ConfigurationStatus> GazeValidationStatusChangedHandler { get; }

		/// <summary>
		/// Does nothing when not resolved; otherwise drops all subscriptions and releases the
		/// component from the manager, while cached values such as Uri and the Has flags keep their
		/// last values.
		/// </summary>
		public void UnResolve()
		{
			if (!IsResolved)
			{
				return;
			}
			IsResolved = false;

			_disposables.Clear();

			_stateComponentManager.UnResolve(this);
		}

		public bool IsResolved { get; private set; }

        public IEnumerable<IStateComponentResolveResult> GetResolveDetails()
        {
            return _details;
        }

        /// <summary>
        /// Writes one line per resolve result, with each of its component evaluation results on an
        /// indented line after it; a null Error is shown as "n/a".
        /// </summary>
        public string GetResolveDetailsAsString()
        {
            var details = new StringBuilder();
            foreach (var resolveDetail in GetResolveDetails())
            {
                if (details.Length > 0)
                {
                    details.Append('\n');
                }

                details.Append("evaluatedPath=" + resolveDetail.EvaluatedPath.Path + ", status=" + resolveDetail.Status);
                var componentEvaluationResults = resolveDetail.ComponentEvaluationResults.ToList();
                for (var i = 0; i < componentEvaluationResults.Count; i++)
                {
                    var componentEvaluationResult = componentEvaluationResults[i];
                    details.Append("\n   componentEvaluationResult{component=" + componentEvaluationResult.Component + ", error="+ (componentEvaluationResult.Error?.Error.ToString() ?? "n/a") + ", success=" + componentEvaluationResult.Success + "}");
                }
            }
            return details.ToString();
        }

        /// <summary>
        /// Describes only the first result whose status is not Success, with its component results
        /// comma-separated inside brackets; returns an empty string when every result succeeded.
        /// </summary>
        public string GetFirstResolveError()
        {
            foreach (var resolveDetail in GetResolveDetails())
            {
                if (resolveDetail.Status != StateComponentResolveStatus.Success)
                {
                    var strBld = new StringBuilder();
                    strBld.Append(resolveDetail.Status).Append(" error for evaluated path ").Append(resolveDetail.EvaluatedPath.Path);

                    var componentEvaluationResults = resolveDetail.ComponentEvaluationResults.ToList();
                    strBld.Append(" [");
                    if (componentEvaluationResults.IsEmpty())
                    {
                        strBld.Append("<No component evaluation results>");
                    }
                    else
                    {
                        for (var i = 0; i < componentEvaluationResults.Count; i++)
                        {
                            if (i > 0)
                            {
                                strBld.Append(",");
                            }

                            var componentEvaluationResult = componentEvaluationResults[i];
                            strBld.Append("componentEvaluationResult{component=" + componentEvaluationResult.Component + ", error=" +
                                          (componentEvaluationResult.Error?.Error.ToString() ?? "n/a") + ", success=" + componentEvaluationResult.Success +
                                          "}");
                        }
                    }

                    strBld.Append("]");

                    return strBld.ToString();
                }
            }

            return string.Empty;
        }

        public int Id { get; private set; }

		/// <summary>
		/// The flag changes only if resolving succeeds; the return value reports that resolve
		/// outcome.
		/// </summary>
		public bool SetIsActive()
		{
			if (ResolveDependencies())
			{
				IsActive = true;
				return true;
			}

			return false;
		}

		public bool SetIsInactive()
		{
			if (ResolveDependencies())
			{
				IsActive = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The new plug-in value comes from the event, while validity is read from the current
		/// state.
		/// </summary>
		private void HandlePluggedInChanged(bool pluggedIn)
		{
			UpdateAvailability(pluggedIn, IsValid);
		}

		/// <summary>
		/// The new validity comes from the event, while plug-in state is read from the current
		/// state.
		/// </summary>
		private void HandleIsValidChanged(bool isValid)
		{
			UpdateAvailability(IsPluggedIn, isValid);
		}

		/// <summary>
		/// Both conditions are required: plugged in but invalid, or valid but unplugged, gives
		/// NotAvailable.
		/// </summary>
		private void UpdateAvailability(bool pluggedIn, bool isValid)
		{
		    if (pluggedIn && isValid)
			{
				Availability = AvailabilityStatus.Available;
			}
			else
			{
				Availability = AvailabilityStatus.NotAvailable;
			}
		}

		public AvailabilityStatus Availability { get; set; }
		public bool IsActive { get; private set; }
		public int PrimaryTrackingSpace { get; set; }

        public event Action PrimaryTrackingSpaceChanged;

		public ITrackerScreenComponent PrimaryTrackerScreenComponent
		{
			get { return _primaryTrackerScreenComponent; }
			// Raises PrimaryTrackingSpaceChanged only when the reference actually changes; the
			// event carries no arguments, so listeners read the property.
			private set
			{
				if (value == _primaryTrackerScreenComponent)
				{
					return;
				}
				_primaryTrackerScreenComponent = value;

				PrimaryTrackingSpaceChanged?.Invoke();
			}
		}

        public event Action UserProfileMappingDataChanged;

	    public UserProfileMappingData UserProfileMappingData
	    {
	        get { return _userProfileMappingData; }
	        // Skips the assignment and event when the new value compares equal to the current one
	        // with ==.
	        private set
	        {
	            if (value == _userProfileMappingData)
	            {
	                return;
	            }
	            _userProfileMappingData = value;

	            UserProfileMappingDataChanged?.Invoke();
	        }
	    }

	    public ConfigurationStatus GazeTrackingValidationStatus { get; private set; }
	    public bool HasGaze { get; private set; }
		public bool HasPresence { get; private set; }
		public bool HasHeadPose { get; private set; }
		public bool HasLowFreqHeadPosition { get; private set; }
		public bool HasLowFreqHeadRotation { get; private set; }
		public bool HasMultipleFaces { get; private set; }
		public bool HasFaceId { get; private set; }

		public Uri Uri { get; private set; }

		public bool IsValid
		{
			// Reports false whenever the component is unresolved, regardless of the stored state.
			get { return IsResolved && _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.validation.isValid"); }
		}

		public IEnumerable<string> ValidationErrors
		{
			get { return _stateComponentManager.GetStateValue<IEnumerable<string>>("{" + Id + "}.component.tracker.validation.errors"); }
		}

		public string PlatformType
		{
			get { return _stateComponentManager.GetStateValue<string>("{" + Id + "}.component.tracker.lowlevel.platformType"); }
		}

		public bool IsBuiltIn
		{
			get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.physical.isBuiltIn"); }
		}

		public bool HasWritableDisplayArea
		{
			get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.lowlevel.isXConfigWritable"); }
		}

		public EyeTrackerIntegrationType IntegrationType
		{
			get
			{
				// A global debug flag, treated as false when absent, forces every tracker to
				// report as Peripheral.
				if (_stateManager.GetStateValueOrFallback("global.debugState.deviceAlwaysPeripheral", false))
				{
					return EyeTrackerIntegrationType.Peripheral;
				}
				return _stateComponentManager.GetStateValue<EyeTrackerIntegrationType>("{" + Id + "}.component.tracker.lowlevel.integrationType");
			}
		}

		public EyeTrackerInfo EyeTrackerInfo
		{
			// Unlike the neighbouring getters, this uses the OrDefault read for the tracker info
			// value.
			get { return _stateComponentManager.GetStateValueOrDefault<EyeTrackerInfo>("{" + Id + "}.component.tracker.lowlevel.eyeTrackerInfo"); }
		}

		public string TrackerModel
		{
			get { return _stateComponentManager.GetStateValue<string>("{" + Id + "}.component.tracker.lowlevel.model"); }
		}

		public string TrackerGeneration
		{
			get { return _stateComponentManager.GetStateValue<string>("{" + Id + "}.component.tracker.lowlevel.generation"); }
		}

		public IEnumerable<StreamTypeId> SupportedStreamTypes
		{
			get { return _stateComponentManager.GetStateValue<IEnumerable<StreamTypeId>>("{" + Id + "}.component.tracker.lowlevel.streamTypeIds"); }
		}

		public bool IsSimulator
		{
			// True only when the hardware type string equals HardwareType.Simulator.
			get { return HardwareType.Simulator.Equals(_stateComponentManager.GetStateValue<string>("{" + Id + "}.component.tracker.platform.hardwareType")); }
		}

		public bool IsPluggedIn
		{
			get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.physical.isPluggedIn"); }
		}

		public void SetPowerState(TrackerPowerState state)
		{
			// Writes the requested power state to the signal path; it does not check whether the
			// component is resolved.
			_stateComponentManager.SetStateValue("{" + Id + "}.component.tracker.signal.power.setState", state);
		}

        /// <summary>
        /// Raised by GazeValidationStatusChangedHandler with arguments in the order (new status,
        /// previous status).
        /// </summary>
        public event Action<ConfigurationStatus, ConfigurationStatus> GazeTrackingValidationStatusChanged;
	}
}
