using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    /// <summary>
    /// Represents a character or a potential start of a character.
    /// I.E. a left mouse button down, a down arrow key or a start of a gamepad button starting to sense via input device
    /// </summary>
    [InputToken(Name = "Any")]
    public abstract class InputToken
    {
        #region Contructors

        protected InputToken(DateTime timestamp)
        {
            Timestamp = timestamp;
        }
        #endregion

        #region Properties

        /// <summary>
        /// When was this transition created.
        /// </summary>
        public DateTime Timestamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Set from inside the assembly; TotalTime is measured from it.
        /// </summary>
        public TimeSpan StartTime
        {
            get;
            internal set;
        }

        public TimeSpan Latency
        {
            get;
            internal set;
        }

        public TimeSpan TotalTime
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// TotalTime is currentTime minus StartTime; a StartTime of 2 s at 5 s gives 3 s.
        /// </summary>
        public virtual void Update(TimeSpan currentTime)
        {
            TotalTime = currentTime - StartTime;
        }

        #endregion
    }
}
