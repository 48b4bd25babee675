using System;

namespace Tobii.EyeX.Common.Presentation.BlackBorder.ViewModel
{
    /// <summary>
    /// View model for black borders view
    /// </summary>
    public class BlackBorderViewModel : ObservableBase
    {
        /// <summary>
        /// Starts as BlackBorders, the first enum member, until a caller sets it.
        /// </summary>
        private BlackBorderSelection _blackBorderSelection;

        /// <summary>
        /// an event that fires when Done is clcked
        /// </summary>
        public event EventHandler Done;

        /// <summary>
        /// an event that fires when Cancel is clicked
        /// </summary>
        public event EventHandler Cancelled;

        /// <summary>
        /// Raise Done
        /// </summary>
        public void Apply()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handler = Done;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raise Cancelled
        /// </summary>
        public void Cancel()
        {
            var handler = Cancelled;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// the currently selected black border style
        /// </summary>
        public BlackBorderSelection BlackBorderSelection
        {
            get
            {
                return _blackBorderSelection;
            }
            set
            {
                // Skipping equal values keeps bound views from getting a change notification when
                // nothing changed.
                if (value != _blackBorderSelection)
                    SetProperty(ref _blackBorderSelection, value, "BlackBorderSelection");
            }
        }
    }
}
