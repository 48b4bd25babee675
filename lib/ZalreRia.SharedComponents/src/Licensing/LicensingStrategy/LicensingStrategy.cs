namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Extensions;
    using PassCondition;
    using Tobii.Licensing.UI;
    using Tobii.Licensing.UI.ViewModel;
    using Utilities;

    /// <summary>
    /// Decides whether the application may run: it may when any of its pass conditions holds
    /// (a condition whose state is unknown counts only when <see cref="IsUnknownStatePass"/>);
    /// otherwise a licence is requested. It also shows the licence library's licensing window for
    /// the product. Closing that window by hand while no condition holds asks for a shutdown.
    /// </summary>
    public class LicensingStrategy : DisposableBase
    {
        private readonly string _title;
        private readonly Uri _icon;
        private readonly ILicensingManager _licensingManager;
        private readonly List<ILicensePassCondition> _passConditions = new List<ILicensePassCondition>();
        private LicensingWindowPresenter _presenter;

        public LicensingStrategy(string title, Uri icon, ILicensingManager licensingManager)
        {
            _title = title;
            _icon = icon;
            _licensingManager = licensingManager;
        }

        /// <summary>
        /// Raised by CheckConditions, and when the outcome changes afterwards.
        /// </summary>
        public event EventHandler<LicenseRequestedEventArgs> LicenseRequested;

        public event EventHandler ShutdownRequested;

        public event EventHandler LicensingWindowShown;

        public event EventHandler LicensingWindowClosed;

        /// <summary>
        /// Null until the conditions are first checked.
        /// </summary>
        public bool? IsLicensed { get; private set; }

        public bool IsLicensingWindowVisible
        {
            get { return _presenter != null && _presenter.IsVisible; }
        }

        protected bool IsUnknownStatePass { get; set; }

        public void CheckConditions()
        {
            IsLicensed = AnyConditionPasses();
            LicenseRequested.Raise(this, new LicenseRequestedEventArgs(IsLicensed != true));
        }

        /// <param name="activate">True to give the window the focus.</param>
        public void ShowLicensingWindow(bool activate)
        {
            if (_presenter == null)
            {
                _presenter = new LicensingWindowPresenter(this);
            }

            _presenter.Show(activate);
            LicensingWindowShown.Raise(this);
        }

        public void HideLicensingWindow()
        {
            _presenter?.Hide();
        }

        public void BringWindowToTop()
        {
            _presenter?.Activate();
        }

        protected void AddPassCondition(ILicensePassCondition passCondition)
        {
            _passConditions.Add(passCondition);
            passCondition.ConditionChanged += OnPassConditionChanged;
        }

        protected IEnumerable<ILicensePassCondition> GetPassConditions()
        {
            return _passConditions.ToList();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                foreach (var passCondition in _passConditions)
                {
                    passCondition.ConditionChanged -= OnPassConditionChanged;
                }

                // Only when a window was shown, so that disposing needs no WPF otherwise.
                if (_presenter != null)
                {
                    HideLicensingWindow();
                }
            }
        }

        private void OnPassConditionChanged(object sender, System.EventArgs e)
        {
            // Before the first check nobody has asked yet; afterwards only a changed outcome is told.
            if (!IsLicensed.HasValue)
            {
                return;
            }

            var wasLicensed = IsLicensed;
            IsLicensed = AnyConditionPasses();
            if (IsLicensed != wasLicensed)
            {
                LicenseRequested.Raise(this, new LicenseRequestedEventArgs(IsLicensed != true));
            }
        }

        private bool AnyConditionPasses()
        {
            return _passConditions.Any(condition => condition.IsPass == true || (IsUnknownStatePass && condition.IsPass == null));
        }

        private void OnWindowClosed(bool isClosedByUser)
        {
            LicensingWindowClosed.Raise(this);

            if (isClosedByUser && IsLicensed != true)
            {
                ShutdownRequested.Raise(this);
            }
        }

        /// <summary>
        /// The licence library's licensing window, kept apart so that the strategy itself needs no
        /// WPF until the window is shown.
        /// </summary>
        private sealed class LicensingWindowPresenter
        {
            private readonly LicensingStrategy _strategy;
            private readonly LicensingViewModel _viewModel;
            private LicensingWindow _window;
            private bool _isHiding;

            public LicensingWindowPresenter(LicensingStrategy strategy)
            {
                _strategy = strategy;
                _viewModel = new LicensingViewModel(strategy._licensingManager.CreateLicenseValidator()) { ProductDescription = strategy._title };
            }

            public bool IsVisible
            {
                get { return _window != null && _window.IsVisible; }
            }

            public void Show(bool activate)
            {
                if (_window == null)
                {
                    _window = new LicensingWindow { DataContext = _viewModel, Title = _strategy._title };
                    if (_strategy._icon != null)
                    {
                        _window.Icon = BitmapFrame.Create(_strategy._icon);
                    }

                    _window.Closed += OnClosed;
                }

                _window.ShowActivated = activate;
                _window.Show();
                if (activate)
                {
                    _window.Activate();
                }
            }

            public void Hide()
            {
                if (_window == null)
                {
                    return;
                }

                _isHiding = true;
                _window.Close();
                _isHiding = false;
            }

            public void Activate()
            {
                _window?.Activate();
            }

            private void OnClosed(object sender, System.EventArgs e)
            {
                _window.Closed -= OnClosed;
                _window = null;
                _strategy.OnWindowClosed(!_isHiding);
            }
        }
    }
}
