// Stands in for the front-end host (the Burn bootstrapper application that is not in the tree): its
// services for the view models, the relay of the engine's events into the view models' messages, and
// the start of the flow. It has no window: the pages are the view models the shell activates.
using System;
using System.Linq;
using Caliburn.Micro;
using Frontend.Diagnostics;
using Frontend.Domain;
using Frontend.Domain.Messages;
using Frontend.Services;
using Frontend.ViewModels;
using Frontend.VisualFlow;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend
{
    public sealed class Host : IAppOrchestrator, IBurnOrchestrator, IBurnContext, IEulaRegistrator, IEulaLinkManager,
                               IViewModelProvider, ILogger, IHandle<BurnStartMessage>
    {
        private readonly BurnEngine _engine;
        private readonly SimpleContainer _container = new SimpleContainer();
        private bool _installed;
        private bool _eulaAccepted;
        private bool _eulaAcceptancePostponed;

        public Host(BurnEngine engine, string productTitle)
        {
            _engine = engine;
            ProductTitle = productTitle;
            Events = new EventAggregator();
            Events.Subscribe(this);

            _container.Instance<IEventAggregator>(Events);
            foreach (var service in GetType().GetInterfaces().Where(i => i.Namespace.StartsWith("Frontend")))
            {
                _container.RegisterInstance(service, null, this);
            }

            engine.DetectPackageComplete += (s, e) => _installed = e.State == PackageState.Present;
            engine.DetectComplete += OnDetectComplete;
            engine.PlanComplete += (s, e) =>
            {
                Events.PublishOnUIThread(new PlanCompletedMessage());
                _engine.Apply();
            };
            engine.ExecuteProgress += (s, e) => Events.PublishOnUIThread(new BurnProgressMessage(e.OverallPercentage, false));
            engine.ApplyComplete += (s, e) => Events.PublishOnUIThread(new BurnDoneMessage(
                e.Status >= 0 ? Result.Ok : Result.Error, e.Status, e.Restart, e.Status >= 0 ? null : $"Error 0x{e.Status:X8}"));

            Shell = new ShellViewModel(Events, this, this, this, this, this);
        }

        public IEventAggregator Events { get; }

        public ShellViewModel Shell { get; }

        public bool HasQuit { get; private set; }

        public string ProductTitle { get; }

        public InstallerGuideActions CurrentInstallerGuideAction { get; set; }

        public bool IsUpdate => false;

        /// <summary>Shows the shell on its start page and asks the engine to detect.</summary>
        public void Start()
        {
            ((IActivate)Shell).Activate();
            Events.PublishOnUIThread(new SetStateMessage("START"));
            _engine.Detect();
        }

        public void Handle(BurnStartMessage message)
        {
            _engine.Plan(message.Action);
        }

        /// <summary>Builds a page with the constructor arguments the container holds.</summary>
        public object GetView(Type viewType)
        {
            var constructor = viewType.GetConstructors().Single();
            return constructor.Invoke(constructor.GetParameters().Select(p => _container.GetInstance(p.ParameterType, null)).ToArray());
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            CurrentInstallerGuideAction = _installed ? InstallerGuideActions.DoNothing : InstallerGuideActions.Install;
            Events.PublishOnUIThread(new ChangePageMessage(_installed ? StateTransition.AlreadyInstalled : StateTransition.NotInstalled));
        }

        public void InitializeMainWindow() => Information("Main window initialized.");
        public void ActivateMainWindow() => Information("Main window activated.");
        public void HideMainWindow() => Information("Main window hidden.");
        public void OnInstallComplete() => Events.PublishOnUIThread(new AfterInstallMessage());
        public void OpenSupportLink() => Information("Support link opened.");
        public void Quit() => HasQuit = true;

        public bool HasEulaAlreadyBeenAccepted() => _eulaAccepted;
        public void SetEulaAcceptedFlag() => _eulaAcceptancePostponed = true;
        public void HandlePostponedEulaAcceptedFlag() => _eulaAccepted |= _eulaAcceptancePostponed;
        public string GetLink() => "about:blank";

        public void Information(string message, params object[] args) => Console.WriteLine("INFO  " + string.Format(message, args));
        public void Error(string message, params object[] args) => Console.WriteLine("ERROR " + string.Format(message, args));
    }
}
