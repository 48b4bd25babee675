/*
 * Shows a modal list of the applications that must be closed before an install continues, and
 * keeps that list current while the dialog is open. The constructor copies the candidate
 * applications, fills RunningApplications with all of them and prunes it at once. A two-second
 * DispatcherTimer then repeats the same process check, adding or removing entries as matching
 * processes start or exit. Done and Abort set DialogResult to true or false, wired through
 * QuavaRia activate handlers or ordinary Click events depending on QuavaRiaHelper.UseQuavaRia, and
 * unloading stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.Presentation
{
    public partial class CloseApplicationDialog : Window
    {
        /// <summary>
        /// Created through the overload that takes a handler and a dispatcher, which starts it
        /// immediately; ticks run on this window's dispatcher thread, so the bound collection is
        /// only changed on the UI thread.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private readonly IEnumerable<CloseApplication> _applications;

        public ObservableCollection<CloseApplication> RunningApplications { get; private set; }
        public string CurrentlyInstallingText { get; private set; }

        public CloseApplicationDialog(string applicationName, Window owner, IEnumerable<CloseApplication> applications)
        {
            CurrentlyInstallingText = string.Format((string)FindResource("CloseApplicationDialog_CurrentlyInstalling"), applicationName);

            Owner = owner;
            DataContext = this;
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Normal, OnTimerTick, Dispatcher);
            // A private snapshot of the input, so every tick enumerates the same fixed set even if
            // the caller's sequence changes later.
            _applications = new List<CloseApplication>(applications);
            RunningApplications = new ObservableCollection<CloseApplication>(applications);
            UpdateRunningApplications();

            InitializeComponent();

            // Versions with a major number of at most 6 and a minor number of at most 1 get
            // 8-pixel rounding on the top corners and square bottom corners; _dialogBorder only
            // exists after InitializeComponent.
            if ( Environment.OSVersion.Version.Major <= 6 && Environment.OSVersion.Version.Minor <= 1 )
            {
                _dialogBorder.CornerRadius = new CornerRadius(8, 8, 0, 0);
            }

            Loaded += (s, e) =>
                {
                    if (Application.QuavaRiaHelper.UseQuavaRia)
                    {
                        if (Application.QuavaRia != null)
                        {
                            Application.QuavaRia.SetIsInteractionRegion(_buttonDone);
                            Application.QuavaRia.SetIsInteractionRegion(_buttonAbort);

                            Application.QuavaRia.AddActivateHandler(_buttonDone, DoneClick);
                            Application.QuavaRia.AddActivateHandler(_buttonAbort, AbortClick);
                        }
                    }
                    else
                    {
                        _buttonDone.Click += DoneClick;
                        _buttonAbort.Click += AbortClick;
                    }
                };

            Unloaded += (s, e) =>
                {
                    _timer.Stop();
                    if (Application.QuavaRiaHelper.UseQuavaRia)
                    {
                        if (Application.QuavaRia != null)
                        {
                            Application.QuavaRia.RemoveActivateHandler(_buttonDone, DoneClick);
                            Application.QuavaRia.RemoveActivateHandler(_buttonAbort, AbortClick);
                        }
                    }
                };
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            UpdateRunningApplications();
        }

        private void UpdateRunningApplications()
        {
            var closedApplications = new List<CloseApplication>();
            var openedApplications = new List<CloseApplication>();
            foreach (var application in _applications)
            {
                // Only the number of matches matters, so each returned Process is disposed
                // straight away to free its handle. Example: with A running and B not, B is
                // removed from RunningApplications and A is kept, or appended at the end if an
                // earlier tick had removed it.
                var processes = Process.GetProcessesByName(application.ProcessName);
                foreach (var process in processes)
                {
                    process.Dispose();
                }
                if (processes.Length == 0)
                {
                    closedApplications.Add(application);
                }
                else
                {
                    openedApplications.Add(application);
                }
            }

            foreach (var closedApplication in closedApplications)
            {
                // Contains and Remove rely on CloseApplication's equality, and the Contains check
                // keeps a tick from adding an entry that is already listed.
                if (RunningApplications.Contains(closedApplication))
                {
                    RunningApplications.Remove(closedApplication);
                }
            }

            foreach (var openedApplication in openedApplications)
            {
                if (!RunningApplications.Contains(openedApplication))
                {
                    RunningApplications.Add(openedApplication);
                }
            }
        }

        /// <summary>
        /// Declared with new, so the dialog is resized to the owner's width and height only when
        /// Owner is assigned through a reference typed as this dialog, as the constructor does.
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

        private void DoneClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends the ShowDialog call with this value, and WPF only allows
            // it on a window opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void AbortClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
