/*
 * Turns each FocusedInteractors update into an enter/leave diff of the vertical interactor list,
 * keyed by interactor Id. The diff is posted as a timestamped tuple of left, entered and current
 * interactors. The dictionary from the previous call is the only state carried between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    internal class EnterLeaveNode : PropagatorNode<FocusedInteractors, ITimestampedData<Tuple<IEnumerable<IInteractor>,
                                                                                         IEnumerable<IInteractor>,
                                                                                         IEnumerable<IInteractor>>>>
    {
        private Dictionary<string, IInteractor> _prevEnteredInteractors = new Dictionary<string, IInteractor>();

        public EnterLeaveNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
        }

        public override void OnDataReceived(FocusedInteractors focusedInteractors)
        {
            Instrumentation.Increment(CounterEnum.EnterLeaveNodeInputDataCount);

            IInteractor[] interactors = focusedInteractors.Vertical;
            var enteredInteractors = new List<IInteractor>();

            // For example, with previous {A, B} and current [B, C], C is entered, B is removed
            // from the old map, and A is left over as left.
            foreach (IInteractor interactor in interactors)
            {
                if (!_prevEnteredInteractors.ContainsKey(interactor.Id))
                {
                    enteredInteractors.Add(interactor);
                }
                else
                {
                    _prevEnteredInteractors.Remove(interactor.Id);
                }
            }

            List<IInteractor> leftInteractors = _prevEnteredInteractors.Values.ToList();
            // ToDictionary throws on duplicate keys, so each Vertical array must hold distinct
            // ids.
            _prevEnteredInteractors = interactors.ToDictionary(interactor => interactor.Id);

            Post(
                TimestampedData.Create(
                    leftInteractors.AsEnumerable(),
                    enteredInteractors.AsEnumerable(),
                    interactors.AsEnumerable(),
                    focusedInteractors.Timestamp
                ));
        }
    }
}
