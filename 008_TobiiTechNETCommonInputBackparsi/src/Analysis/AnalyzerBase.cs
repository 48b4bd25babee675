/*
 * Base for input analyzers. It holds the InputHistory that the subclasses shown enqueue tokens
 * into, and it inherits disposal from DisposableBase.
 */
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public abstract class AnalyzerBase
         : DisposableBase
    {
        #region Properties

        /// <summary>
        /// Publicly settable, so the history an analyzer writes to can be swapped after
        /// construction.
        /// </summary>
        public InputHistory InputHistory
        {
            get;
            set;
        }
        #endregion

        #region Constructors

        protected AnalyzerBase(InputHistory inputHistory)
        {
            InputHistory = inputHistory;
        }

        #endregion
    }
}
