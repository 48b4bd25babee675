using System;
using System.Globalization;
using IntPtr = System.IntPtr;
using System.Windows.Forms;

namespace Tobii.QuavaRia.Client.Interaction.Forms
{
    /// <summary>
    /// Represents the identifier for an interactive WinForms control.
    /// </summary>
    public class WinFormsInteractionRegionIdentifier : WindowBoundInteractionRegionIdentifier
    {
        readonly Control _control;
        IntPtr _hashCode = IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinFormsInteractionRegionIdentifier"/> class.
        /// </summary>
        /// <param name="control">The control which interaction region identification relates to.</param>
        public WinFormsInteractionRegionIdentifier(Control control)
            : base(control.Handle)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            _control = control;
        }
        
        /// <summary>
        /// The control associated with the region identifier.
        /// </summary>
        public Control Control
        {
            get { return _control; }
        }

        /// <summary>
        /// Returns faster than base implementation because if can rely on always hashing based on control Handle.
        /// </summary>
        public override int GetHashCode()
        {
            // Do the slow hashcode calculation once and cache it until it's needed again.
            if (_hashCode == IntPtr.Zero)
                UpdateHashCode();

            // ToInt32 throws OverflowException on 64-bit if the handle value exceeds the Int32
            // range.
            return _hashCode.ToInt32();
        }

        public override IntPtr NativeHwnd
        {
            get { return _control.Handle; }
        }

        public override bool Equals(InteractionRegionIdentifier other)
        {
            var wfregion = other as WinFormsInteractionRegionIdentifier;
            if (wfregion != null)
            {
                // Equality goes by the Control instance, so it stays stable when the handle
                // changes; only the hash has to be refreshed.
                return wfregion.Control.Equals(Control);
            }

            return base.Equals(other);
        }

        /// <summary>
        /// Manually update the cached hashcode in case control.Handle has been recreated
        /// </summary>
        internal void UpdateHashCode()
        {
            // Reading NativeHwnd can force creation of the control's handle.
            _hashCode = NativeHwnd;
        }

        /// <inheritdoc cref="InteractionRegionIdentifier.ToString"/>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "WinFormsInteractionRegion - Control = {0}", _control);
        }
    }
}
