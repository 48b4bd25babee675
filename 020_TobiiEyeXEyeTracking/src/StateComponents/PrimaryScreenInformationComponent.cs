/*
 * Provides the primary screen information for one tracker by mirroring the low-level screen
 * information of one screen id. Each change notification for that screen is stored and pushed to
 * the provided value for the tracker. The first unplug raises ScreenUnplugged and flags the
 * component for re-evaluation. Eligibility and the provided value apply only to the param equal to
 * the tracker id. UpdateScreenId moves the needed path and subscription to another screen and
 * forces re-evaluation.
 */
using System;
using System.Reactive.Linq;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class PrimaryScreenInformationComponent : ValueStateComponentBase
    {
        /// <summary>
        /// Raised with the tracker id first and the screen id second.
        /// </summary>
        public event Action<int, int> ScreenUnplugged;

        private readonly PropertyPath _providedPath = new PropertyPath("component.tracker.trackingSpaces.primary.screenInformation");

        private int _screenId;
        private readonly int _trackerId;

        private PropertyPath _screenInformationPath;

        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;
        private readonly ValueGetter<ScreenInformation> _valueGetter;
        /// <summary>
        /// Set by an unplug or a screen id change, and cleared at the start of each eligibility
        /// evaluation.
        /// </summary>
        private bool _needsReEvaluation;
        private IDisposable _screenInformationUpdatedSubscription;

        public PrimaryScreenInformationComponent(int screenId, int trackerId, IStateComponentManager stateComponentManager, IStateManager stateManager)
        {
            _trackerId = trackerId;
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;

            SetupForScreen(screenId);

            _valueGetter = AddValueByGetter(_providedPath, GetScreenInformation, stateManager);
        }

        public ScreenInformation ScreenInformation { get; private set; }

        private ScreenInformation GetScreenInformation(string param)
        {
            // Any other param gets null, so the value exists only for this tracker.
            if (param.Equals(_trackerId.ToString()))
            {
                return ScreenInformation;
            }

            return null;
        }


        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            _needsReEvaluation = false;
            evaluationError = null;

            var trackerId = _trackerId;

            // Params are compared as strings, so tracker id 7 matches "7" but not "07".
            if (!param.Equals(trackerId.ToString()))
            {
                return false;
            }

            var screenInformation = _stateComponentManager.GetStateValueOrDefault<ScreenInformation>(_screenInformationPath);

            // An absent screen or an unplugged one makes the component ineligible.
            return screenInformation != null && screenInformation.IsPluggedIn;
        }

        public override bool NeedsReEvaluation(string param)
        {
            return _needsReEvaluation;
        }

        public override bool Activate(string param)
        {
            // Reads the value again from the state component manager and publishes it for this
            // param.
            ScreenInformation = _stateComponentManager.GetStateValueOrDefault<ScreenInformation>(_screenInformationPath);
            _valueGetter.SetValue(param, ScreenInformation);
            return base.Activate(param);
        }

        public override bool DeActivate(string param)
        {
            // Deactivation clears both the cached and the published value.
            ScreenInformation = null;
            _valueGetter.SetValue(param, ScreenInformation);
            return base.DeActivate(param);
        }

        private void HandleScreenInformationUpdated(ScreenInformation updatedScreenInformation)
        {
            ScreenInformation = updatedScreenInformation;

            // The flag stops repeat events: further unplugged updates before the next evaluation
            // do not raise ScreenUnplugged again.
            if (!updatedScreenInformation.IsPluggedIn && !_needsReEvaluation)
            {
                _needsReEvaluation = true;
                ScreenUnplugged?.Invoke(_trackerId, _screenId);
            }

            _valueGetter.SetValue(_trackerId.ToString(), updatedScreenInformation);
        }

        public void UpdateScreenId(int screenId)
        {
            // The same id is a no-op and keeps the existing subscription.
            if (_screenId == screenId) return;

            // The old path is removed before SetupForScreen adds the new one and replaces the
            // subscription.
            RemoveNeededPath(_screenInformationPath);

            SetupForScreen(screenId);

            _needsReEvaluation = true;
        }

        private void SetupForScreen(int screenId)
        {
            _screenId = screenId;
            _screenInformationPath = new PropertyPath($"{{{_screenId.ToString()}}}.component.trackingSpace.lowlevel.screenInformation");
            AddNeededPath(_screenInformationPath, false);

            // Disposing the previous subscription first means only the current screen's updates
            // reach the handler.
            _screenInformationUpdatedSubscription?.Dispose();

            _screenInformationUpdatedSubscription = _stateManager.CreateSimpleStateChangedObservable<ScreenInformation>(_screenInformationPath)
                .Do(HandleScreenInformationUpdated)
                .Subscribe();
        }
    }
}
