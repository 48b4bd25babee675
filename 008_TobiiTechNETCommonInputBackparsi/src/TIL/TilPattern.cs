/*
 * Matches a sequence of items against the most recent tokens of an input queue. Match first walks
 * back from the newest token, dropping tokens the optional filter rejects and checking token
 * types. It then checks each item's full constraints from oldest to newest, and finally an
 * optional minimum TotalTime on the last token. Per-item results go into the caller's list, and a
 * failed final-delay check adds that delay to the caller's request list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL
{
    [DataContract(Namespace = "Tobii", Name = "TilPattern")]
    public class TilPattern
    {
        /// <summary>
        /// items is required; a null emitted-token list becomes an empty list, and a zero final
        /// delay turns that check off.
        /// </summary>
        public TilPattern(List<TilItem> items, List<SerializableType> emittedTokensOnMatch = null)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            EmittedTokensOnMatch = emittedTokensOnMatch ?? new List<SerializableType>();
            RequiredFinalDelayTimeToMatch = TimeSpan.Zero;
            Items = items;
        }

        /// <summary>
        /// Zero disables the check; otherwise the last matched token's TotalTime must reach this
        /// value.
        /// </summary>
        [DataMember(Name = "RequiredFinalDelayTimeToMatch")]
        public TimeSpan RequiredFinalDelayTimeToMatch { get; set; }

        [DataMember(Name = "EmittedTokensOnMatch")]
        public List<SerializableType> EmittedTokensOnMatch { get; private set; }

        [DataMember(Name = "Items")]
        public List<TilItem> Items { get; private set; }

        [DataMember(Name = "Filter")]
        public TilFilterBase Filter { get; set; }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class cannot be further reduced")]
        public bool Match(InputToken[] queue, List<TilItem.MatchResult> validationResults, List<TimeSpan> finalDelayRequests)
        {
            // Throws for an empty item list; a queue shorter than the item list fails at once
            // without touching validationResults.
            if (this.Items.Count <= 0)
            {
                throw new InvalidOperationException("Cannot match on empty pattern");
            }

            if (this.Items.Count > queue.Length)
            {
                return false;
            }

            // One Unknown slot is appended per item; later results are written by item index
            // counted from 0.
            for (int i = 0; i < this.Items.Count; i++)
            {
                validationResults.Add(TilItem.MatchResult.Unknown);
            }

            // Filtering removes tokens from this copy only, so the caller's array stays as it was.
            List<InputToken> queueAsList = queue.ToList();
            int queueIterator = 0;
            for (int patternIterator = 0; patternIterator < this.Items.Count; patternIterator++)
            {
                // Item n-1-p is paired with the p-th token from the end of the filtered list;
                // removing a rejected token shortens the list, so the start index is recomputed on
                // each round.
                queueIterator = queueAsList.Count - 1 - patternIterator;
                while (true)
                {
                    if (queueIterator < 0)
                    {
                        return false;
                    }

                    if (queueIterator >= queueAsList.Count)
                    {
                        return false;
                    }

                    var input = queueAsList[queueIterator];

                    if (this.Filter != null && !this.Filter.Evaluate(input))
                    {
                        // Trace with two items and tokens [A, B, X] where X is rejected: X is
                        // removed, B pairs with the last item, and then index 0 gives A for the
                        // first item.
                        queueAsList.RemoveAt(queueIterator);
                        queueIterator--;
                        continue;
                    }

                    var targetIndex = this.Items.Count - 1 - patternIterator;
                    var tilItem = Items[targetIndex];
                    if (((Type)tilItem.ExpectedInputTokenType).IsAssignableFrom(input.GetType()))
                    {
                        break;
                    }

                    // A type mismatch ends the match at once; the loop does not skip ahead to an
                    // older token.
                    validationResults[targetIndex] = TilItem.MatchResult.InvalidInputToken;
                    return false;
                }
            }

            // After the backward pass, queueIterator points at the token paired with item 0, and
            // from there the tail holds exactly one filtered token per item, so this pass reads
            // them from oldest to newest.
            for (var itemIterator = 0; itemIterator < this.Items.Count; itemIterator++)
            {
                var inputToken = queueAsList[queueIterator++];
                var validationResult = Items[itemIterator].MatchWithConstraints(inputToken);
                validationResults[itemIterator] = validationResult;

                if (validationResult != TilItem.MatchResult.Accepted)
                {
                    return false;
                }

                // Example: a 300 ms final delay with a last token of 120 ms marks that item
                // TemporalConstraintNotMet and requests 300 ms; a zero delay skips this check.
                if (itemIterator == Items.Count - 1 &&
                    RequiredFinalDelayTimeToMatch != TimeSpan.Zero &&
                    inputToken.TotalTime < RequiredFinalDelayTimeToMatch)
                {
                    validationResults[itemIterator] = TilItem.MatchResult.TemporalConstraintNotMet;
                    finalDelayRequests.Add(RequiredFinalDelayTimeToMatch);
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            // Joins the item strings with single spaces; the empty seed leaves a leading space
            // that Trim removes, so items "a" and "b" give "a b".
            return Items.Aggregate(string.Empty, (result, current) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", result, current)).Trim();
        }
    }
}
