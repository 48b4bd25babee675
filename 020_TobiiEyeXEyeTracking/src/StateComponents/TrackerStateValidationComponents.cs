/*
 * Supplies three tracker validation components that each pass a rank to a shared base class and
 * add an error message for each problem they find in the device state. The fallback component, at
 * rank 1000, runs the broadest checks. The Loveland component, limited to one hardware type, and
 * the head mounted display component, eligible only for that integration type, both use rank 2000
 * and only reject a device with no streams. Every check in a Validate method runs, so one device
 * can collect several messages.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public sealed class FallbackTrackerStateValidationComponent : TrackerStateValidationComponentBase
    {
        public FallbackTrackerStateValidationComponent(IStateManager stateManager, IStateComponentManager stateComponentManager)
            : base(stateManager, stateComponentManager, 1000)
        {
        }

        protected override void Validate(
            List<string> errors,
            Parallelogram3 displayArea,
            string platformType,
            EyeTrackerIntegrationType integrationType,
            IEnumerable<StreamTypeId> streamTypeIds,
            EyeTrackerInfo eyeTrackerInfo)
        {
            // Emptiness is tested by Equals against Parallelogram3.Empty.
            if (Parallelogram3.Empty.Equals(displayArea))
            {
                errors.Add("Display area is empty");    
            }

            if (streamTypeIds.IsEmpty())
            {
                errors.Add("No streams provided");    
            }

            if (integrationType == EyeTrackerIntegrationType.Generic)
            {
                errors.Add("Integration type not set");
            }

            // The prefix test ignores case, so "VR-2" lowers to "vr-2" and matches. A null or
            // empty platform type skips this check.
            if (!platformType.IsNullOrEmpty() && platformType.ToLower().StartsWith("vr"))
            {
                errors.Add("Device is intentionally ignored by engine");
            }

            // Upper-casing makes the prefix test case-insensitive, and SerialNumber must be
            // non-null.
            if (eyeTrackerInfo.SerialNumber.ToUpper().StartsWith("TPNA1"))
            {
                errors.Add("Device is intentionally ignored by engine");
            }
        }
    }

    public sealed class LovelandTrackerStateValidationComponent : TrackerStateValidationComponentBase
    {
        public LovelandTrackerStateValidationComponent(IStateManager stateManager, IStateComponentManager stateComponentManager)
            : base(stateManager, stateComponentManager, 2000)
        {
        }

        /// <summary>
        /// Limits this component to the hardware type equal to HardwareType.EyeXLite.
        /// </summary>
        protected override bool IsCorrectHardwareType(string hardwareType)
        {
            return HardwareType.EyeXLite.Equals(hardwareType);
        }

        protected override void Validate(
            List<string> errors,
            Parallelogram3 displayArea,
            string platformType,
            EyeTrackerIntegrationType integrationType,
            IEnumerable<StreamTypeId> streamTypeIds,
            EyeTrackerInfo eyeTrackerInfo)
        {
            if (streamTypeIds.IsEmpty())
            {
                errors.Add("No streams provided");
            }
        }
    }

    public sealed class HeadMountedDisplayTrackerStateValidationComponent : TrackerStateValidationComponentBase
    {
        public HeadMountedDisplayTrackerStateValidationComponent(IStateManager stateManager, IStateComponentManager stateComponentManager)
            : base(stateManager, stateComponentManager, 2000)
        {
        }

        /// <summary>
        /// Eligible only when the integration type stored for the parameter's tracker is
        /// HeadMountedDisplay. For parameter 3 the key is "{3}." followed by the integration type
        /// path. No evaluation error is ever reported.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return StateManager.GetStateValue<EyeTrackerIntegrationType>($"{{{param}}}.{IntegrationTypePath.Path}") == EyeTrackerIntegrationType.HeadMountedDisplay;
        }

        protected override void Validate(
            List<string> errors,
            Parallelogram3 displayArea,
            string platformType,
            EyeTrackerIntegrationType integrationType,
            IEnumerable<StreamTypeId> streamTypeIds,
            EyeTrackerInfo eyeTrackerInfo)
        {
            if (streamTypeIds.IsEmpty())
            {
                errors.Add("No streams provided");
            }
        }
    }
}
