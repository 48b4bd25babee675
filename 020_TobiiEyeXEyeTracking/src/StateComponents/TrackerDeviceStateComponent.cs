/*
 * Holds the last known description of one eye tracker device and serves it as state values under
 * paths that start with the tracker id in braces. The constructor stores the state setter and id
 * first, then fills every property through UpdateDeviceState, then registers the paths it can
 * answer. Each later UpdateDeviceState call overwrites all properties and reports whether any
 * input differed. Only the display area and the plugged-in flag push their new values to the state
 * setter as they change. GetState picks a value by the last segment of the requested path, and the
 * activation methods only record which parameters are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Configuration.Common.Extensions;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class TrackerDeviceStateComponent : ICompetingStateProvider
    {
        public int Id { get; private set; }
        public Uri Uri { get; private set; }

        /// <summary>
        /// Replaced on every update by a new list copied from the input, so later changes to the
        /// caller's sequence never reach this value.
        /// </summary>
        public IEnumerable<StreamTypeId> SupportedStreamTypes { get; private set; }
        public EyeTrackerIntegrationType IntegrationType { get; private set; }

        public string FirmwareVersion { get; private set; }

        public string Generation { get; private set; }

        public string Model { get; private set; }

        public string SerialNumber { get; private set; }

        public string PlatformType { get; private set; }

        public string SubplatformType { get; private set; }

        public bool IsXConfigWritable { get; private set; }

        public bool IsPowerSaveCapable { get; private set; }

        public bool IsWakeOnGazeCapable { get; private set; }

        /// <summary>
        /// Starts null, so the first assignment through BuiltInDisplayArea always counts as a
        /// change.
        /// </summary>
        private Parallelogram3 _buildInDisplayArea;

        public Parallelogram3 BuiltInDisplayArea
        {
            get
            {
                return _buildInDisplayArea;
            }
            // Publishes to the state setter only when the new value differs by Equals from the
            // stored one, or when nothing was stored yet. The key is built from Id, so Id must be
            // set before this setter first runs.
            private set
            {
                if (_buildInDisplayArea != null && _buildInDisplayArea.Equals(value))
                {
                    return;
                }

                _buildInDisplayArea = value;

                // With Id 3 the key is "{3}.component.tracker.lowlevel.builtInDisplayArea",
                // because the doubled braces in the interpolated string emit literal braces around
                // the id.
                _stateSetter.SetStateValue($"{{{Id}}}.component.tracker.lowlevel.builtInDisplayArea", _buildInDisplayArea);
            }
        }

        public EyetrackerMountingGeometry MountingGeometry { get; private set; }

        /// <summary>
        /// Local time of the last UpdateDeviceState call, refreshed even when nothing changed.
        /// </summary>
        public DateTime LastUpdateDateTime { get; private set; }

        private readonly IStateSetter _stateSetter;

        private bool _isTrackerPluggedIn;

        public bool IsTrackerPluggedIn
        {
            get
            {
                return _isTrackerPluggedIn;
            }

            // Publishes only when the flag actually flips, so setting true twice publishes once.
            // The field starts false, so a device constructed as unplugged publishes nothing at
            // construction.
            set
            {
                if (_isTrackerPluggedIn == value)
                {
                    return;
                }

                _isTrackerPluggedIn = value;

                _stateSetter.SetStateValue($"{{{Id}}}.component.tracker.physical.isPluggedIn", _isTrackerPluggedIn);
            }
        }

        /// <summary>
        /// Creates a placeholder device with empty strings, no streams, Generic integration,
        /// XConfig writable, not plugged in, an empty display area and no mounting geometry.
        /// </summary>
        public TrackerDeviceStateComponent(IStateSetter stateSetter, int id, Uri uri)
            : this(stateSetter, id, uri, string.Empty, new List<StreamTypeId>(0), EyeTrackerIntegrationType.Generic, string.Empty, string.Empty, string.Empty, true, false, false, string.Empty, string.Empty, false, Parallelogram3.Empty, null)
        { }

        public TrackerDeviceStateComponent(IStateSetter stateSetter, int id, Uri uri, string serialNumber, IEnumerable<StreamTypeId> supportedStreamTypes, EyeTrackerIntegrationType integrationType, string firmwareVersion, string generation, string model, bool isXConfigWritable, bool isPowerSaveCapable, bool isWakeOnGazeCapable, string platformType, string subplatformType, bool isPluggedIn, Parallelogram3 displayArea, EyetrackerMountingGeometry mountingGeometry)
        {
            // The setter and Id are assigned before UpdateDeviceState because the property setters
            // it triggers publish through _stateSetter with keys built from Id.
            _stateSetter = stateSetter;

            Id = id;
            Uri = uri;
            SerialNumber = serialNumber;
            // Gives the first change check in UpdateDeviceState a stored sequence to compare
            // against.
            SupportedStreamTypes = new List<StreamTypeId>(0);

            UpdateDeviceState(
                serialNumber,
                supportedStreamTypes,
                integrationType,
                firmwareVersion,
                generation,
                model,
                isXConfigWritable,
                isPowerSaveCapable,
                isWakeOnGazeCapable,
                platformType,
                subplatformType,
                isPluggedIn,
                displayArea,
                mountingGeometry);

            // Each path is the id in braces followed by a suffix, and GetState tells the paths
            // apart by their last segment only.
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.url");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.streamTypeIds");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.integrationType");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.firmwareVersion");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.generation");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.model");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.serialNumber");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.isXConfigWritable");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.isPowerSaveCapable");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.isWakeOnGazeCapable");
            _providesForPaths.Add($"{{{id}}}.component.tracker.lowlevel.integrationType");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.lowlevel.platformType");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.lowlevel.subplatformType");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.lowlevel.builtInDisplayArea");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.lowlevel.eyeTrackerInfo");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.lowlevel.mountingGeometry");
            _providesForPaths.Add($"{{{Id}}}.component.tracker.physical.isPluggedIn");
        }

        /// <summary>
        /// Null-aware inequality: a non-null a is compared with its own Equals, and a null a counts
        /// as changed only when b is non-null. For example, (null, null) gives false, (null, "x")
        /// gives true, and ("x", null) gives true because "x".Equals(null) is false.
        /// </summary>
        private bool HasChanged<T>(T a, T b)
        {
            if (a != null)
            {
                return !a.Equals(b);
            }

            if (b == null)
            {
                return false;
            }

            return true;
        }

        public bool UpdateDeviceState(string serialNumber, IEnumerable<StreamTypeId> supportedStreamTypes,
            EyeTrackerIntegrationType integrationType, string firmwareVersion, string generation, string model,
            bool isXConfigWritable, bool isPowerSaveCapable, bool isWakeOnGazeCapable, string platformType,
            string subplatformType, bool isPluggedIn, Parallelogram3 displayArea, EyetrackerMountingGeometry mountingGeometry)
        {
            // A null input is treated as no streams. Copying the input detaches the stored list
            // from the caller's sequence.
            var streamIds = supportedStreamTypes == null
                ? new List<StreamTypeId>(0)
                : new List<StreamTypeId>(supportedStreamTypes);

            // Computed before any property is assigned, because it compares the incoming values
            // with the current ones. Stream types are compared in order, so [A, B] against a
            // stored [B, A] counts as a change.
            var hasChanged = (
                HasChanged(SerialNumber, serialNumber)
                || SupportedStreamTypes == null
                || !streamIds.SequenceEqual(SupportedStreamTypes)
                || HasChanged(IntegrationType, integrationType)
                || HasChanged(FirmwareVersion, firmwareVersion)
                || HasChanged(Generation, generation)
                || HasChanged(Model, model)
                || HasChanged(IsXConfigWritable, isXConfigWritable)
                || HasChanged(IsPowerSaveCapable, isPowerSaveCapable)
                || HasChanged(IsWakeOnGazeCapable, isWakeOnGazeCapable)
                || HasChanged(PlatformType, platformType)
                || HasChanged(SubplatformType, subplatformType)
                || HasChanged(BuiltInDisplayArea, displayArea)
                || HasChanged(IsTrackerPluggedIn, isPluggedIn)
                || HasChanged(MountingGeometry, mountingGeometry)
                );

            // Every property is overwritten whether or not anything differed.
            SerialNumber = serialNumber;
            SupportedStreamTypes = streamIds;
            IntegrationType = integrationType;
            FirmwareVersion = firmwareVersion;
            Generation = generation;
            Model = model;
            IsXConfigWritable = isXConfigWritable;
            IsPowerSaveCapable = isPowerSaveCapable;
            IsWakeOnGazeCapable = isWakeOnGazeCapable;
            PlatformType = platformType;
            SubplatformType = subplatformType;
            IntegrationType = integrationType;
            // Rebuilt from three corners of displayArea, so displayArea must be non-null. The
            // setter then publishes only if the rebuilt value differs from the stored one.
            BuiltInDisplayArea = new Parallelogram3(displayArea.TopLeft, displayArea.TopRight, displayArea.BottomLeft);
            MountingGeometry = mountingGeometry;

            IsTrackerPluggedIn = isPluggedIn;
            LastUpdateDateTime = DateTime.Now;

            // True when at least one compared input differed from the stored value before this
            // call.
            return hasChanged;
        }

        public System.Threading.Tasks.Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // Only the last path segment selects the value, so the id prefix is not checked
            // against Id. Each result is returned as an already completed task.
            switch (pathToState.Leaf().Path)
            {
                case "url":
                    // Returns the text the Uri was created from.
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, Uri.OriginalString));

                case "streamTypeIds":
                    // Returns an array copy, so holders of the result cannot change the stored
                    // list.
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, SupportedStreamTypes.ToArray()));

                case "firmwareVersion":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, FirmwareVersion));

                case "generation":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, Generation));

                case "model":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, Model));

                case "serialNumber":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, SerialNumber));

                case "isXConfigWritable":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, IsXConfigWritable));

                case "isPowerSaveCapable":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, IsPowerSaveCapable));

                case "isWakeOnGazeCapable":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, IsWakeOnGazeCapable));

                case "integrationType":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, IntegrationType));

                case "platformType":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, PlatformType));

                case "subplatformType":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, SubplatformType));

                case "isPluggedIn":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, IsTrackerPluggedIn));

                case "builtInDisplayArea":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, BuiltInDisplayArea));

                case "mountingGeometry":
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, MountingGeometry));

                case "eyeTrackerInfo":
                    // Builds a new EyeTrackerInfo on each request from the current properties. The
                    // firmware version, integration type and model are converted through extension
                    // methods.
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, new EyeTrackerInfo()
                    {
                        EyeXControllerCoreVersion = FirmwareVersion.ToEyeXControllerVersion(),
                        FirmwareVersion = FirmwareVersion.ToFirmwareVersion(),
                        Generation = Generation,
                        IntegrationType = IntegrationType.ToPrdName(),
                        SubplatformType = SubplatformType,
                        IsXConfigWritable = IsXConfigWritable,
                        IsPowerSaveCapable = IsPowerSaveCapable,
                        IsWakeOnGazeCapable = IsWakeOnGazeCapable,
                        ModelName = Model.ToModelName(),
                        SerialNumber = SerialNumber
                    }));

                default:
                    // A leaf that matches none of the cases yields a completed task with a null
                    // result.
                    return System.Threading.Tasks.Task.FromResult<IStateBag>(null);
            }
        }

        /// <summary>
        /// Parameters currently activated. Because this is a set, activating the same parameter
        /// twice stores it once.
        /// </summary>
        private readonly HashSet<string> _isActiveForPaths = new HashSet<string>();

        /// <summary>
        /// One shared empty sequence, returned by NeedsPaths for every instance.
        /// </summary>
        private static readonly IEnumerable<PropertyPath> EmptyPaths = new List<PropertyPath>(0);

        private readonly List<PropertyPath> _providesForPaths = new List<PropertyPath>();

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get
            {
                return _providesForPaths;
            }
        }

        public IEnumerable<PropertyPath> NeedsPaths
        {
            get { return EmptyPaths; }
        }

        public int Rank
        {
            get { return 2000; }
        }

        /// <summary>
        /// Never asks for pre-evaluation, whatever the parameter.
        /// </summary>
        public bool PreEvaluateEligibility(string param)
        {
            return false;
        }

        /// <summary>
        /// Always reports eligible, with no error, whatever the parameter.
        /// </summary>
        public bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return true;
        }

        public bool Activate(string param)
        {
            // Adding an already active parameter changes nothing, so a single DeActivate undoes
            // any number of Activate calls for it.
            _isActiveForPaths.Add(param);
            return true;
        }

        public bool DeActivate(string param)
        {
            _isActiveForPaths.Remove(param);
            return true;
        }

        public bool IsActive
        {
            get
            {
                // True while at least one parameter is activated.
                return _isActiveForPaths.Any();
            }
        }

        public bool NeedsReEvaluation(string param)
        {
            return false;
        }
    }
}
