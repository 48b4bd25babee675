/*
 * Asks the user to install a newer .NET version and shows a download link and a Continue button.
 * The dialog closes once the user continues or a check finds an accepted .NET version installed. A
 * System.Timers.Timer started in the constructor checks every five seconds against the recommended
 * version range. Both that tick and the button lead to ReleaseAndClose, which sets DialogResult to
 * true, stops the timer, releases the semaphore handed in by the caller and closes the window.
 * Clicking the link text opens the URL through Process.Start.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;

namespace Tobii.UpdateNotifier.Presentation
{
    /// <summary>
    /// Interaction logic for UpdateDotNetDialog.xaml
    /// </summary>
    public partial class UpdateDotNetDialog : Window
    {
        /// <summary>
        /// Default target of the link and of Process.Start, replaced by the constructor's updateUrl
        /// when that value is neither null nor empty.
        /// </summary>
        private readonly string _updateUrl = "http://www.microsoft.com/net/download.aspx";
        /// <summary>
        /// Passed in by the caller and released when the dialog closes through ReleaseAndClose.
        /// </summary>
        private readonly Semaphore _netDialogClose;
        private readonly System.Timers.Timer _dotNetUpdatedTimer;
        private readonly DotNetVersionInfoRange _recommendedVersionRange;
        private bool _released;

        public UpdateDotNetDialog(Window owner, string updateUrl, Semaphore waitHandle, DotNetVersionInfoRange recommendedVersionRange, INameProvider nameProvider)
        {
            Owner = owner;
            DataContext = this;
            if (!String.IsNullOrEmpty(updateUrl))
                _updateUrl = updateUrl;

            _netDialogClose = waitHandle;

            InitializeComponent();

            // These named elements exist only after InitializeComponent, so they are filled in
            // here and not earlier.
            _captionTextBlock.Text = nameProvider.UpdateNotifierProductName;
            _updateLinkTextBlock.Text = _updateUrl;
            _updateLinkTextBlock.MouseLeftButtonDown += UpdateLinkClick;

            _recommendedVersionRange = recommendedVersionRange;
            // Elapsed fires on a thread-pool thread every 5000 ms, which is why ReleaseAndClose
            // marshals to the dispatcher; the timer keeps running until ReleaseAndClose stops it.
            _dotNetUpdatedTimer = new System.Timers.Timer(5000);
            _dotNetUpdatedTimer.Elapsed += DotNetUpdatedTimerElapsed;
            _dotNetUpdatedTimer.Start();

            Loaded += (s, e) =>
                {
                    if (Application.QuavaRiaHelper.UseQuavaRia)
                    {
                        if(Application.QuavaRia!=null)
                        {
                            Application.QuavaRia.SetIsInteractionRegion(_continueButton);
                            Application.QuavaRia.AddActivateHandler(_continueButton, ContineButtonClick);
                        }
                    }
                    else
                    {
                        _continueButton.Click += ContineButtonClick;
                    }
                };
            Unloaded += (s, e) =>
                            {
                                if(Application.QuavaRiaHelper.UseQuavaRia)
                                {
                                    if (Application.QuavaRia != null)
                                    {
                                        Application.QuavaRia.RemoveActivateHandler(_continueButton, ContineButtonClick);
                                    }
                                }
                            };
        }

        
        private void DotNetUpdatedTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Only watch for installed .NET if there is a required .NET version
            if (_recommendedVersionRange != null)
            {
                // A new detector is built on each tick, and a non-null result from
                // GetHighestAcceptedNetVersion closes the dialog without user input.
                var dotNetUtils = new DotNetVersionDetector(_recommendedVersionRange);
                var netVersion = dotNetUtils.GetHighestAcceptedNetVersion();
                if (netVersion != null)
                {
                    Log.InfoFormat("Required .NET version found ({0}), closing popup for .NET download.", netVersion);
                    ReleaseAndClose();
                }
            }
        }

        /// <summary>
        /// Sets the owner and resizes window to same size.
        /// </summary>
        public new Window Owner
        {
            get { return base.Owner; }
            set
            {
                base.Owner = value;
                if (value != null)
                {
                    Width = Owner.Width;
                    Height = Owner.Height;
                }
            }
        }

        private void ContineButtonClick(object sender, RoutedEventArgs e)
        {
            ReleaseAndClose();
        }

        /// <summary>
        /// Can be reached from the timer thread, so it re-queues itself on the UI dispatcher before
        /// touching the window. A click and a tick close together can both arrive here; only the
        /// first releases the semaphore and closes the window.
        /// </summary>
        private void ReleaseAndClose()
        {
            var uiThreadDispatcher = System.Windows.Application.Current.Dispatcher;
            if (!uiThreadDispatcher.CheckAccess())
            {
                uiThreadDispatcher.BeginInvoke(new Action(ReleaseAndClose));
                return;
            }

            // The flag is read and set only after the dispatcher check, so both callers reach it
            // in turn on the UI thread and need no lock.
            if (_released)
                return;
            _released = true;

            DialogResult = true;
            if (_dotNetUpdatedTimer != null)
            {
                _dotNetUpdatedTimer.Stop();
            }
            _netDialogClose.Release();
            Close();
        }

        void UpdateLinkClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If starting the process fails, the error is logged and the dialog stays open.
                Process.Start(_updateUrl);
            }
            catch (Exception ex)
            {
                Log.Error("Failded to start process " + _updateUrl, ex);
            }
        }
    }
}
