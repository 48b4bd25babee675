/*
 * Gates the install or update flow on EULA acceptance. When its view attaches it loads the license
 * from the link manager into the view and activates the main window. Agree enables the Next
 * button, which records acceptance and publishes a page change. That change is Next for Install
 * and Update for Update, taken from the burn orchestrator's current guide action. If the EULA was
 * already accepted, BeforeActivation publishes the change at once and refuses activation, skipping
 * the page.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Frontend.Diagnostics;
using Frontend.Domain;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;
using Frontend.Views;

namespace Frontend.ViewModels
{
    public sealed class LicenseAgreementPageViewModel : Screen, IVisualFlowPage
    {
        private readonly IEventAggregator _events;
        private readonly IAppOrchestrator _appOrchestrator;
        private readonly IEulaRegistrator _eulaRegistrator;
        private readonly IEulaLinkManager _eulaLinkManager;
        private readonly IBurnOrchestrator _burnOrchestrator;
        private readonly ILogger _logger;

        private bool _agree;
        public bool Agree
        {
            get { return _agree; }
            set
            {
                if (_agree == value) return;
                _agree = value;
                // CanNextButton is derived from Agree, so it is notified here; Caliburn.Micro's
                // Can-prefix convention uses it to enable or disable NextButton.
                NotifyOfPropertyChange(() => CanNextButton);
                NotifyOfPropertyChange(() => Agree);
            }
        }

        public bool CanNextButton => Agree;

        public string AgreeText => new TextHelper().GetLicenseAgreeText();
        public string NextButtonText => new TextHelper().GetLicenseNextButtonText();

        public LicenseAgreementPageViewModel(IEventAggregator events,
            IAppOrchestrator appOrchestrator,
            IEulaRegistrator eulaRegistrator,
            IEulaLinkManager eulaLinkManager,
            IBurnOrchestrator burnOrchestrator,
            ILogger logger)
        {
            _events = events;
            _appOrchestrator = appOrchestrator;
            _eulaRegistrator = eulaRegistrator;
            _eulaLinkManager = eulaLinkManager;
            _logger = logger;
            _burnOrchestrator = burnOrchestrator;
            Agree = false;
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The attached view must be a LicenseAgreementPageView, because the cast that follows
            // throws InvalidCastException for any other view type.
            base.OnViewAttached(view, context);

            ((LicenseAgreementPageView) view).LoadLicense(_eulaLinkManager.GetLink());
            _appOrchestrator.ActivateMainWindow();            
        }

        public void NextButton()
        {
            // Repeats the Agree check, so a direct call made without agreement does nothing.
            if (Agree)
            {
                _eulaRegistrator.SetEulaAcceptedFlag();
                _events.PublishOnUIThread(new ChangePageMessage(GetNextPageTransition()));
            }
        }

        public StateTransition GetNextPageTransition()
        {
            switch (_burnOrchestrator.CurrentInstallerGuideAction)
            {
                case InstallerGuideActions.Install:
                    return StateTransition.Next;
                case InstallerGuideActions.Update:
                    return StateTransition.Update;
                case InstallerGuideActions.DoNothing:
                // DoNothing and any other value are logged as errors but still fall back to Next.
                default:
                    _logger.Error($"{nameof(LicenseAgreementPageViewModel)} is activated while in {_burnOrchestrator.CurrentInstallerGuideAction} guide action state");
                    return StateTransition.Next;
            }
        }

        public bool BeforeActivation(KeyValuePair<string, object>[] args)
        {
            // Publishing the transition and returning false moves an already-accepted EULA
            // straight to Next or Update.
            if (_eulaRegistrator.HasEulaAlreadyBeenAccepted())
            {
                _events.PublishOnUIThread(new ChangePageMessage(GetNextPageTransition()));
                return false;
            }
            return true;
        }
    }
}
