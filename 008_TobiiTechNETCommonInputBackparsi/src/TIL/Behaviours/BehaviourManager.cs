/*
 * Fans input out to a list of behaviours. Each mouse move and each Update call goes to every
 * behaviour in list order, and disposal disposes every behaviour before the manager's own base
 * disposal. The manager keeps the caller's list itself, so changes the caller makes to it are seen
 * on the next call.
 */
using System;
using System.Collections.Generic;

using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    public class BehaviourManager
        : DisposableBase
        , IInputTarget
    {
        #region Properties

        public List<IBehaviour> Behaviours
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public BehaviourManager(List<IBehaviour> behaviours)
        {
            Behaviours = behaviours;
        }
        #endregion

        #region Methods

        public void NewMouseMove(MouseMoveData mouseMoveData)
        {
            foreach (var behaviour in Behaviours)
            {
                behaviour.NewMouseMove(mouseMoveData);
            }
        }

        public void Update(InputHistory inputHistory)
        {
            foreach (var behaviour in Behaviours)
            {
                behaviour.Update(inputHistory);
            }
        }
        /// <summary>
        /// The loop runs whatever the flag is, and behaviours are disposed before the base so they
        /// go first.
        /// </summary>
        protected override void Dispose(Boolean isDisposingManagedResources)
        {
            foreach (var behaviour in Behaviours)
            {
                behaviour.Dispose();
            }
            base.Dispose(isDisposingManagedResources);
        }
        #endregion
    }
}
