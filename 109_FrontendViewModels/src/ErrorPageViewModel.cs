/*
 * Shows an error page. At construction the headline comes from a TextHelper keyed by the burn
 * orchestrator's current installer guide action, and a WorkingStatusMessage(false) clears the
 * working state. An optional detail string is filled in from navigation arguments before
 * activation. The page opens a support link through the app orchestrator and publishes a Next page
 * change from its button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using Frontend.Diagnostics;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels.Helpers;
using Frontend.VisualFlow;

namespace Frontend.ViewModels
{
    public sealed class ErrorPageViewModel : IVisualFlowPage, INotifyPropertyChanged
    {
        private readonly IEventAggregator _events;
        private readonly IAppOrchestrator _appOrchestrator;
        private readonly IBurnOrchestrator _burnOrchestrator;

        private string _ErrorText;
        public string ErrorText
        {
            get { return _ErrorText; }
            private set
            {
                // string.Equals on two strings compares by value and treats two nulls as equal, so
                // assigning the same text raises no PropertyChanged.
                if (string.Equals(_ErrorText, value)) return;
                _ErrorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private string _ErrorDescription;
        public string ErrorDescription
        {
            get { return _ErrorDescription; }
            private set
            {
                if (string.Equals(_ErrorDescription, value)) return;
                _ErrorDescription = value;
                OnPropertyChanged(nameof(ErrorDescription));
            }
        }

        public ErrorPageViewModel(
            IEventAggregator events,
            IAppOrchestrator appOrchestrator,
            IBurnOrchestrator burnOrchestrator
        )
        {
            _events = events;
            _appOrchestrator = appOrchestrator;
            _burnOrchestrator = burnOrchestrator;
            ErrorText = new TextHelper(_burnOrchestrator.CurrentInstallerGuideAction).GetErrorPageText();
            // Starts empty so the description shows nothing unless BeforeActivation supplies an
            // ERROR_MESSAGE argument.
            ErrorDescription = "";
            _events.PublishOnUIThread(new WorkingStatusMessage(false));
        }

        public bool BeforeActivation(KeyValuePair<string, object>[] args)
        {
            if (args != null)
            {
                // Only the first entry keyed ERROR_MESSAGE is used, converted with ToString; with
                // no such key the description is left as it was.
                if (args.Any(a => a.Key == "ERROR_MESSAGE"))
                {
                    ErrorDescription = args.First(a => a.Key == "ERROR_MESSAGE").Value.ToString();
                }
            }

            // Returns true on every path, so this page never blocks its own activation.
            return true;
        }

        public void GoToSupport()
        {
            _appOrchestrator.OpenSupportLink();
        }

        public void NextButton()
        {
            _events.PublishOnUIThread(new ChangePageMessage(StateTransition.Next));
        }

        public string PrimaryHeading => new TextHelper().GetErrorPrimaryHeading();
        public string SupportButtonText => new TextHelper().GetErrorSupportButton();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
