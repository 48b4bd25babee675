/*
 * Fires when its sub-triggers succeed one after another on consecutive Update calls, each call
 * testing only the next one in order.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class SequenceTrigger : InputTriggerBase
    {
        private readonly List<InputTriggerBase> _sequence;
        private int _index;

        public SequenceTrigger(List<InputTriggerBase> sequence)
        {
            // Keeps the caller's list itself, not a copy.
            _sequence = sequence;
        }

        public override bool Update(InputHistory inputHistory)
        {
            // Example: for sequence A, B, if A succeeds and then B fails, the index returns to 0
            // and the next call tests A again.
            if (_sequence[_index++].Update(inputHistory))
            {
                if (_index == _sequence.Count)
                {
                    _index = 0;
                    return true;
                }
            }
            else
            {
                _index = 0;
            }

            return false;
        }
    }
}
