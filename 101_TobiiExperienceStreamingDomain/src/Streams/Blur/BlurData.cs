/*
 * Immutable value that pairs a blur status with the reason for it. Equality compares both fields,
 * so two instances built from the same pair are interchangeable, which BlurStream relies on to
 * skip repeats.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Streams.Blur
{
    #region StructDeclaration
    public readonly struct BlurData : IEquatable<BlurData>
    #endregion
    {
        #region Properties
        public BlurStatus Status { get; }
        public BlurStateChangedReason Reason { get;  }        
        #endregion
        #region Constructors
        public BlurData(BlurStatus status, BlurStateChangedReason reason)
        {
            Status = status;
            Reason = reason;
        }
        #endregion
        #region IEquatable<BlurData>

        public bool Equals(BlurData other)
        {
            return Status == other.Status && Reason == other.Reason;
        }

        public override bool Equals(object obj)
        {
            if (obj is BlurData blurData)
            {
                return Equals(blurData);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashing the same tuple that Equals compares makes equal values hash alike.
            return (Status, Reason).GetHashCode();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Prints, for example, "Blurred because DetectedAbsence".
        /// </summary>
        public override string ToString()
        {
            return $"{Status} because {Reason}";
        }
        #endregion
    }
}
