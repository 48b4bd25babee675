/*
 * Raises DetectionEvent synchronously for entries whose ID is in the list, then forwards every
 * entry to the parent whether it matched or not.
 */
using System;
using System.Linq;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class DetectIDsFilter : BaseFilter 
    {
        private readonly String[] _IDs;
        /// <summary>
        /// The empty default handler means raising the event needs no null check.
        /// </summary>
        public event  EventHandler<Entry> DetectionEvent = (param0, param1) => { };

        public DetectIDsFilter(IStatistics parent, string[] IDs) : base(parent)
        {
            _IDs = IDs ?? new string[]{};
        }

        #region Overrides of BaseFilter

        public override void Record(Entry entry)
        {
            if (_IDs.Contains(entry.ID))
                DetectionEvent(this, entry);
            
            Parent.Record(entry);
        }

        #endregion
    }
}
