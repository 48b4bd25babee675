/*
 * Base pattern item that checks one input token: the token must be an instance of the expected
 * type, and its TotalTime must pass the chosen comparison against TimeConstraintTime. Subclasses
 * call this check first and then add their own.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items
{
    [DebuggerDisplay("LexicalPattern:{LexicalPattern}")]
    [DataContract(Namespace = "Tobii", Name = "TilItem")]
    public class TilItem
    {
        /// <summary>
        /// Per-item outcome written into a pattern's validation results; Unknown is the value a
        /// pattern fills in before checking.
        /// </summary>
        public enum MatchResult
        {
            Unknown,
            Accepted,
            InvalidInputToken,
            TemporalConstraintNotMet,
            InputConstraintNotMet,
            ThrewException,
        }

        /// <summary>
        /// Comparison applied as token TotalTime against TimeConstraintTime; None skips the time
        /// check.
        /// </summary>
        public enum Operator
        {
            None,
            EqualTo,
            GreaterThan,
            GreaterThanOrEqualTo,
            LessThan,
            LessThanOrEqualTo,
        }

        public TilItem(Type expectedInputTokenType, TimeSpan minimumIdleTimeBeforeItem)
        {
            // The time is stored, but TimeOperator keeps its default None, so the time has no
            // effect until an operator is set.
            this.ExpectedInputTokenType = (SerializableType)expectedInputTokenType;
            this.TimeConstraintTime = minimumIdleTimeBeforeItem;
        }

        [DataMember(Name = "ExpectedInputTokenType")]
        public SerializableType ExpectedInputTokenType { get; protected set; }

        [DataMember(Name = "TimeConstraintTime")]
        public TimeSpan TimeConstraintTime { get; set; }

        [DataMember(Name = "TimeOperator")]
        public Operator TimeOperator { get; set; }

        public virtual MatchResult MatchWithConstraints(InputToken token)
        {
            // Instances of subclasses of the expected type pass this check, and a null token
            // returns InvalidInputToken.
            if (!ExpectedInputTokenType.TypeInternal.IsInstanceOfType(token))
            {
                return MatchResult.InvalidInputToken;
            }

            switch (this.TimeOperator)
            {
                case Operator.None:
                    break;
                // Example with 200 ms: EqualTo accepts only exactly 200 ms, GreaterThan rejects
                // 200 and accepts 201, and LessThanOrEqualTo accepts 200 and rejects 201.
                case Operator.EqualTo:
                    if (token.TotalTime != this.TimeConstraintTime)
                    {
                        return MatchResult.TemporalConstraintNotMet;
                    }
                    break;
                case Operator.GreaterThan:
                    if (token.TotalTime <= this.TimeConstraintTime)
                    {
                        return MatchResult.TemporalConstraintNotMet;
                    }
                    break;
                case Operator.GreaterThanOrEqualTo:
                    if (token.TotalTime < this.TimeConstraintTime)
                    {
                        return MatchResult.TemporalConstraintNotMet;
                    }
                    break;
                case Operator.LessThan:
                    if (token.TotalTime >= this.TimeConstraintTime)
                    {
                        return MatchResult.TemporalConstraintNotMet;
                    }
                    break;
                case Operator.LessThanOrEqualTo:
                    if (token.TotalTime > this.TimeConstraintTime)
                    {
                        return MatchResult.TemporalConstraintNotMet;
                    }
                    break;
            }

            // An operator value outside the enum falls through as if it were None.
            return MatchResult.Accepted;
        }
    }
}
