/*
 * Behaviour with an on/off state driven by controllers. The constructor builds one controller per
 * ControllerSettings entry through the factory and adds each controller's acquisition profile to
 * the aggregated profile. On each Update every controller checks its triggers against the input
 * history and may call Start, Cancel or Complete, which set IsActive relative to IsActiveDefault.
 * Each real change of IsActive raises IsActiveChanged with the new value.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    public class BehaviourStateChangedEventArgs
        : EventArgs
    {
        public Boolean IsBehaviourActive
        {
            get;
            private set;
        }

        public BehaviourStateChangedEventArgs(Boolean isBehaviourActive)
        {
            IsBehaviourActive = isBehaviourActive;
        }
    }

    public abstract class StatefulBehaviourBase
        : BehaviourBase
    {
        #region Fields

        /// <summary>
        /// Volatile, so a read on any thread sees the latest written value.
        /// </summary>
        private volatile Boolean _isActive;

        #endregion

        #region Properties

        public List<Controllers.BehaviourControllerBase> Controllers
        {
            get;
            set;
        }

        public Boolean IsActive
        {
            get
            {
                return _isActive;
            }
            protected set
            {
                // Only real changes raise the event, so setting the same value again is silent.
                if (value != _isActive)
                {
                    _isActive = value;
                    OnActiveChanged();
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler<BehaviourStateChangedEventArgs> IsActiveChanged = (s, e) => { };

        #endregion

        #region Constructors

        protected StatefulBehaviourBase(BehaviourData data, IBehaviourControllerFactory behaviourControllerFactory)
            : base(data)
        {
            // This runs before Controllers exists. With IsActiveDefault true it raises
            // IsActiveChanged during construction and calls any OnActiveChanged override before
            // the derived constructor has run.
            IsActive = Data.Settings.IsActiveDefault;
            Controllers = new List<Controllers.BehaviourControllerBase>()
            {

            };

            foreach (var systemBehaviourControllerSetting in data.ControllerSettings)
            {

                var systemBehaviourController = behaviourControllerFactory.CreateController(systemBehaviourControllerSetting);
                Controllers.Add(systemBehaviourController);
                AggregatedInputAcquisitionProfile.ChildProfiles.Add(systemBehaviourController.InputAcquisitionProfile);
            }
        }

        #endregion

        #region Event Handlers

        protected virtual void OnActiveChanged()
        {
            IsActiveChanged(this, new BehaviourStateChangedEventArgs(IsActive));
        }

        #endregion

        #region Methods

        public virtual void Start()
        {
            // Moves to the non-default state: true when IsActiveDefault is false, and false when
            // it is true.
            IsActive = !Data.Settings.IsActiveDefault;
        }

        public virtual void Cancel()
        {
            // Cancel and Complete do the same here, returning to the default; subclasses may
            // override either one.
            IsActive = Data.Settings.IsActiveDefault;
        }

        public virtual void Complete()
        {
            IsActive = Data.Settings.IsActiveDefault;
        }

        /// <summary>
        /// Controllers run in construction order, so a state change made by one is visible to the
        /// later ones in the same update.
        /// </summary>
        public override void Update(InputHistory inputHistory)
        {
            foreach (var behaviourController in Controllers)
            {
                behaviourController.UpdateTriggers(this, inputHistory);
            }
        }

        /// <summary>
        /// Resets every controller but leaves IsActive unchanged.
        /// </summary>
        public void Reset()
        {
            foreach (var behaviour in Controllers)
            {
                behaviour.Reset();
            }
        }


        #endregion
    }
}
