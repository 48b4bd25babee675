/*
 * Drives the page shown after installation. When its view is ready it publishes a working status
 * of true, tells the app orchestrator the install is complete and hides the main window. It
 * subscribes to the event aggregator at construction, and a later AfterInstallMessage makes it
 * publish a Quit page change. Its text properties build a new TextHelper on every read.
 */
using Caliburn.Micro;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;
using Tobii.Bundle.Frontend.UI.Common.Localization;

namespace Frontend.ViewModels
{
    public class AfterInstallPageViewModel : Screen, IHandle<AfterInstallMessage>
    {
        private readonly IEventAggregator _events;
        private readonly IAppOrchestrator _appOrchestrator;

        public string HeaderText => new TextHelper().GetAfterInstallPrimaryHeading();
        public string BodyText => new TextHelper().GetAfterInstallBodyText();
        public string NextButtonText => LanguageResources.StartingOob_Button_Close;

        public AfterInstallPageViewModel(IEventAggregator events, IAppOrchestrator appOrchestrator)
        {
            _events = events;
            // Without this subscription the aggregator would not deliver AfterInstallMessage to
            // Handle, so the Quit page change would not be published.
            _events.Subscribe(this);
            _appOrchestrator = appOrchestrator;
        }

        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);
            _events.PublishOnUIThread(new WorkingStatusMessage(true));
            _appOrchestrator.OnInstallComplete();
            _appOrchestrator.HideMainWindow();
        }

        public void NextButton()
        {
            _appOrchestrator.HideMainWindow();
        }

        public void Handle(AfterInstallMessage message)
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Quit));
        }
    }
}
