/*
 * Wraps a WinForms control as a window-bound interaction region and routes thread checks,
 * invocation and activation to that control. The region listens for the control's HandleCreated
 * event. When the handle is recreated, it registers itself again in Regions under the identifier's
 * refreshed hash, and Dispose removes that listener. Reads and writes of Enabled, and activation,
 * must happen on the control's UI thread.
 */
using System;
using System.Windows.Forms;
using Tobii.QuavaRia.Common;

namespace Tobii.QuavaRia.Client.Interaction.Forms
{
    /// <summary>
    /// Represents an interactive region in a WinForms control.
    /// </summary>
    public class WinFormsInteractionRegion : WindowBoundInteractionRegion, IDisposable
    {
        readonly IErrorReportingService _errorReportingService;

        internal WinFormsInteractionRegion(WinFormsInteractionRegionIdentifier identifier, IErrorReportingService errorReportingService)
            : base(identifier)
        {
            if (errorReportingService == null)
                throw new ArgumentNullException("errorReportingService");

            _errorReportingService = errorReportingService;

            // The control's event now references this region, so the region stays reachable while
            // the control lives until Dispose detaches the handler.
            identifier.Control.HandleCreated += OnControlHandleCreated;
        }

        public new WinFormsInteractionRegionIdentifier RegionIdentifier
        {
            get { return (WinFormsInteractionRegionIdentifier)base.RegionIdentifier; }
        }

        public override bool InvokeRequired
        {
            get { return RegionIdentifier.Control.InvokeRequired; }
        }

        public override bool? Enabled
        {
            get
            {
                ThrowIfWrongThread();
                var controlEnabled = RegionIdentifier.Control.Enabled;
                // The region's own setting can only narrow the control's state. Base false with
                // the control enabled gives false, and base null gives the control's value alone,
                // so the result is never null.
                return base.Enabled.HasValue ? base.Enabled.Value & controlEnabled : controlEnabled;
            }
            set
            {
                ThrowIfWrongThread();
                base.Enabled = value;
            }
        }

        /// <inheritdoc cref="IDynamicInteractionRegion.Invoke"/>
        public override object Invoke(Delegate method, params object[] args)
        {
            return RegionIdentifier.Control.Invoke(method, args);
        }

        public override void OnActivate(ActivationSource source)
        {
            ThrowIfWrongThread();

            // Only buttons get a synthesized click; other controls rely on the base activation
            // alone.
            var button = RegionIdentifier.Control as Button;

            if (button != null)
            {
                // This will raise the click event on the button.
                button.PerformClick();
            }

            base.OnActivate(source);
        }

        /// <summary>
        /// On recreation of the control handle, perform cleanup and recreation of this Interaction Region.
        /// </summary>
        private void OnControlHandleCreated(object sender, EventArgs e)
        {
            // The identifier's cached hash still holds the old handle, so the region must be
            // removed before UpdateHashCode and added back afterwards. Updating first would leave
            // the registry unable to find the old entry. Regions that are not currently registered
            // are left alone.
            if (Regions.RegisteredRegions.ContainsKey(RegionIdentifier))
            {
                Regions.Remove(RegionIdentifier);
                RegionIdentifier.UpdateHashCode();
                Regions.Add(this);
                _errorReportingService.LogDebugFormat("WinForms region with Control '{0}' readded due to recreation of underlying Control handle.", RegionIdentifier.Control);
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RegionIdentifier.Control.HandleCreated -= OnControlHandleCreated;
            }
        }

        void ThrowIfWrongThread()
        {
            if (InvokeRequired)
                throw new InvalidOperationException("Method must be called on the main thread.");
        }
    }
}
