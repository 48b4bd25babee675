/*
 * Trigger that fires when any of its TIL patterns matches the input history. Each update checks
 * every pattern against a new snapshot of the history and enqueues the tokens that each matching
 * pattern emits. Delay requests from patterns that fell short of their final delay are passed back
 * to the history.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL
{
    [DataContract(Namespace = "Tobii", Name = "TilTrigger")]
    public class TilTrigger : InputTriggerBase
    {
        /// <summary>
        /// Because of this flag the history capacity is set only on the first Update, even if a
        /// later call passes a different history.
        /// </summary>
        private bool _hasUpdatedRequiredQueueCapacity;
        
        public TilTrigger(List<TilPattern> patterns)
        {
            Patterns = patterns;
        }

        [DataMember(Name = "Patterns")]
        public List<TilPattern> Patterns { get; private set; }

        public List<TilItem.MatchResult> LastMatch { get; private set; }

        public int RequiredQueueCapacity
        {
            get
            {
                // Largest item count among the patterns; the extra 0 keeps Max from throwing when
                // there are no patterns.
                return Patterns.Select(pattern => pattern.Items.Count).Union(new[] { 0 }).Max();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class cannot be further reduced")]
        public override bool Update(InputHistory inputHistory)
        {
            // Created on first use, then cleared on each update and passed to the Match call of
            // every pattern.
            if (LastMatch == null)
            {
                LastMatch = new List<TilItem.MatchResult>();
            }

            if (!_hasUpdatedRequiredQueueCapacity)
            {
                inputHistory.SetMinimumCapacity(RequiredQueueCapacity);
                _hasUpdatedRequiredQueueCapacity = true;
            }
            
            bool wasTriggered = false;
            List<TimeSpan> finalDelayRequests = new List<TimeSpan>();

            LastMatch.Clear();

            // All patterns are evaluated even after one matches, and ToArray is called again for
            // each one.
            foreach (TilPattern pattern in Patterns)
            {
                if (pattern.Match(inputHistory.ToArray(), LastMatch, finalDelayRequests))
                {
                    wasTriggered = true;
                
                    foreach (SerializableType t in pattern.EmittedTokensOnMatch)
                    {
                        try
                        {
                            // Each emitted type is created with its parameterless constructor; any
                            // failure, including a type that is not an InputToken, is caught and
                            // that token is skipped.
                            inputHistory.EnqueueInputToken((InputToken) Activator.CreateInstance((Type) t));
                        }
                        catch (Exception)
                        {
                            // Ignored
                        }
                    }
                }
            }

            // Delay requests come from patterns that failed on the final delay; they are added once,
            // whether or not another pattern matched.
            inputHistory.AddNewTimers(finalDelayRequests);

            return wasTriggered;
        }
    }
}
