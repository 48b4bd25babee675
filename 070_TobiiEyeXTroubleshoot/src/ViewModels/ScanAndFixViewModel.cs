/*
 * Scan page that runs component analysers, shows their progress and found problems, then collects
 * log files into a package for display and for support. A page sequence moves between the intro,
 * working and result pages. Once the view is ready, the tracker generation can switch to a short
 * intro and fast-working flow. That flow runs only the application analyser and then opens the
 * support dialog. Analysers run one after another, and any analysers they request run recursively
 * before the next one. Progress events update the step text and progress value, and errors and
 * warnings feed a de-duplicated list until a breaking step stops it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Castle.Core.Internal;
using Newtonsoft.Json;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Troubleshoot.Extensions;
using Tobii.EyeX.Troubleshoot.Localization;
using Tobii.EyeX.Troubleshoot.Scanning;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Services;
using Tobii.EyeX.Troubleshoot.Statistics;
using Tobii.EyeX.Troubleshoot.ViewModels.PageMachine;
using Tobii.Statistics.Client.Recorders;
using Timer = System.Timers.Timer;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class ScanAndFixViewModel : Screen
    {
        private const int EngineCommunitationTimeout = 500;
        /// <summary>
        /// The generation value reaching the callback is lower-cased before it is compared with
        /// these constants. Only GenerationEyeXLite, GenerationVr and GenerationIs3 select the fast
        /// flow.
        /// </summary>
        public const string GenerationIs3 = "is3";
        public const string GenerationIs20 = "g5";
        public const string GenerationIs4 = "is4";
        public const string GenerationEyeXLite = "eyexlite";
        public const string GenerationEtSimulator = "etsimulator";
        public const string GenerationVr = "vr";
        /// <summary>
        /// This is compared with the lower-cased integration type to set IsPeripheral.
        /// </summary>
        public const string Peripheral = "peripheral";

        private readonly IEventAggregator _eventAggregator;
        private readonly IStatisticRecorder _statisticRecorder;
        private readonly IEyeTrackerInfoService _trackerInfoService;
        private readonly PageSequence _pageSequence;
        /// <summary>
        /// This list is filled once from the injected sequence, keeping its order, and that order
        /// is the scan order of the full path.
        /// </summary>
        private readonly List<IComponentAnalyser> _componentAnalysers = new List<IComponentAnalyser>();

        private string _headerText;
        private string _description;
        private string _currentStepDescription;
        private string[] _packageFiles;
        private bool _isFastTroubleshootingMode = true;
        private bool _isPeripheral;

        public ScanAndFixViewModel(IEventAggregator eventAggregator, IEnumerable<IComponentAnalyser> analysers, IStatisticRecorder statisticRecorder, IEyeTrackerInfoService trackerInfoService)
        {
            _eventAggregator = eventAggregator;
            _statisticRecorder = statisticRecorder;
            _trackerInfoService = trackerInfoService;
            foreach (var analyser in analysers)
            {
                _componentAnalysers.Add(analyser);
            }

            _pageSequence = new PageSequence();
            // The default is the full intro, working and result path; a fast generation replaces
            // it later.
            _pageSequence.SetWorkflow(ScanAndFixPageIndex.Intro, ScanAndFixPageIndex.Working, ScanAndFixPageIndex.Result);
            // Each page entry raises a notification for all properties (null name), so any binding
            // that depends on the page refreshes.
            _pageSequence.PageEnter += (s, p) => { NotifyOfPropertyChange(null); };

            HeaderText = LanguageResources.ScanAndFix_PrimaryHeading_Title;
            ListOfFoundErrorsAndWarnings = new ObservableCollection<ProgressInfo>();
            // _packageFiles is still null here, so the control starts with no files. Each scan
            // refills it through SetFileInfo.
            LogFileControl = new LogFileControlViewModel(_packageFiles, ShowMode.FileList);
            // Default when we don't want to show details, hide everything below the details header
            ShowDetails = false;
        }

        protected override void OnViewReady(object view)
        {
            // Both queries report through callbacks, so the workflow, fast mode and the peripheral
            // flag keep their current values until the callbacks fire.
            _trackerInfoService.GetEyeTrackingGeneration(EngineCommunitationTimeout, SetEyeTrackerGeneration);
            _trackerInfoService.GetEyeTrackingInfoIntegrationType(SetEyeTrackerIntgrationType);
        }

        private void SetEyeTrackerGeneration(string generation)
        {
            // A fast generation also shortens the workflow to intro plus fast working. Any other
            // generation keeps the current workflow and turns fast mode off.
            if(FastTroubleshootingRequired(generation))
            {
                _pageSequence.SetWorkflow(ScanAndFixPageIndex.Intro, ScanAndFixPageIndex.WorkingFast);
                _isFastTroubleshootingMode = true;
            }
            else
            {
                _isFastTroubleshootingMode = false;
            }
        }

        private void SetEyeTrackerIntgrationType(string integrationType)
        {
            // A null or empty value leaves the previous flag. The comparison lower-cases with the
            // current culture, e.g. "Peripheral" gives true.
            if (!integrationType.IsNullOrEmpty())
            {
                _isPeripheral = integrationType.ToLower() == Peripheral;
            }
        }

        private bool FastTroubleshootingRequired(string value)
        {
            // A null generation would throw here. For example, "VR" lowers to "vr" and selects
            // fast mode.
            value = value.ToLowerInvariant();
            return value == GenerationEyeXLite || value == GenerationVr || value == GenerationIs3;
        }

        public ObservableCollection<ProgressInfo> ListOfFoundErrorsAndWarnings { get; }

        public ScanAndFixPageIndex ScanAndFixPage => _pageSequence.CurrentPage;

        public LogFileControlViewModel LogFileControl { get; }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                NotifyOfPropertyChange("HeaderText");
            }
        }

        /// <summary>
        /// This rises by 4 for each accepted step description and is reset to 0 by Back. The
        /// notifications come from the CurrentStepDescription setter, not from here.
        /// </summary>
        public double CurrentProgress { get; set; }

        public string CurrentStepDescription
        {
            get { return _currentStepDescription; }
            set
            {
                // Empty values are ignored without notifying, so the empty string assigned in Back
                // keeps the old text and does not advance progress.
                if (string.IsNullOrEmpty(value))
                    return;

                _currentStepDescription = value;
                CurrentProgress += 4;
                NotifyOfPropertyChange(() => CurrentProgress);
                NotifyOfPropertyChange(() => CurrentStepDescription);
            }
        }

        public string Description
        {
            get { return _description; }
            set { }
        }

        public bool IsPeripheral => _isPeripheral;

        private void ClearDescription()
        {
            // This resets the backing field directly and raises no notification.
            _description = string.Empty;
        }

        public void OpenDefaultBrowser(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                this.LogError($"Could not open uri '{url}': {ex.Message}");
            }
        }

        public string GetStartedLink => ErrorLinksProvider.GetInitialHelpUri;
        public void GetStarted() => OpenDefaultBrowser(GetStartedLink);

        public void LearnMore(string uri) => OpenDefaultBrowser(uri);

        /// <summary>
        /// This is an async void UI action. From the first page it returns to the issue-type
        /// screen, and from the result page it clears the queued zip folders and scans again.
        /// Otherwise it steps back one page.
        /// </summary>
        public async void Back()
        {
            ClearDescription();
            CurrentProgress = 0;
            CurrentStepDescription = string.Empty;
            // Clearing the flag lets a new scan list errors again after a breaking step.
            StopShowingErrors = false;

            if (_pageSequence.IsFirstPage)
            {
                _eventAggregator.PublishOnUIThread(new ChangeScreenMessage(typeof(IssueTypeViewModel)));
                return;
            }
            else if (_pageSequence.CurrentPage == ScanAndFixPageIndex.Result)
            {
                Packager.FoldersToZip.Clear();
                await ScanAndFix();
                return;
            }

            _pageSequence.Prev();
        }

        public async Task ScanAndFix()
        {
            _statisticRecorder.Record("troubleshoot.scan.start");
            // The previous package and the error list are cleared, so each scan starts from
            // nothing.
            Packager.Clear();
            ListOfFoundErrorsAndWarnings.Clear();

            if (_isFastTroubleshootingMode)
            {
                // In the fast path, only the injected analysers of the application-analyser type
                // run. The page then returns to intro, and the support dialog opens with this
                // scan's files.
                await ScanWithAnalysers(ScanAndFixPageIndex.WorkingFast, _componentAnalysers.OfType<TobiiApplicationAnalyser>());
                _pageSequence.CurrentPage = ScanAndFixPageIndex.Intro;
                // This fresh control in attachments mode is built after the scan, so _packageFiles
                // already holds the new files.
                _eventAggregator.PublishOnUIThread(new OpenDialogMessage(typeof(CustomerSupportViewModel), new LogFileControlViewModel(_packageFiles, ShowMode.Attachments)));
            }
            else
            {
                await ScanWithAnalysers(ScanAndFixPageIndex.Working, _componentAnalysers);
                // In the default workflow, moving on from the working page lands on the result
                // page.
                Next();
            }
        }

        private async Task ScanWithAnalysers(ScanAndFixPageIndex page, IEnumerable<IComponentAnalyser> analysers)
        {
            // The page is set first so the working view shows while the analysers run. Files are
            // collected only after all of them finish, then pushed to LogFileControl.
            _pageSequence.CurrentPage = page;
            await RunComponentAnalysers(analysers);
            _packageFiles = Packager.CollectPackage();
            LogFileControl.SetFileInfo(_packageFiles);
        }

        private async Task RunComponentAnalysers(IEnumerable<IComponentAnalyser> componentAnalysers)
        {
            foreach (var componentAnalyser in componentAnalysers)
            {
                // The handler is kept in a local so the same delegate can be removed after the
                // run. Each analyser's progress events reach ShowProgress while it runs.
                EventHandler<ProgressInfo> handler = (sender, s) => ShowProgress(s);
                componentAnalyser.ProgressMessage += handler;
                // Each analyser runs without cancellation and is awaited before the next one
                // starts.
                var analysisResult = await componentAnalyser.Run(CancellationToken.None);

                // The analyser's overall pass or fail is reported as Done or Error for its own
                // scanning step.
                ShowProgress(analysisResult, componentAnalyser.ScanningStep);

                componentAnalyser.ProgressMessage -= handler;
                if (analysisResult.RequestedAnalysis != null && analysisResult.RequestedAnalysis.Count > 0)
                {
                    // Requested analysers run depth-first. For example, with the list A, C, where
                    // A requests B, the order is A, B, C.
                    await RunComponentAnalysers(analysisResult.RequestedAnalysis);
                }
            }
        }

        private void ShowProgress(ComponentAnalysisResult info, ScanningSteps scanningStep)
        {
            ShowProgress(info.Passed ? new ProgressInfo(scanningStep, ProgressInfoType.Done) : new ProgressInfo(scanningStep, ProgressInfoType.Error));
        }

        private void ShowProgress(ProgressInfo info)
        {
            // This is built only to look up the step's display name, whether it has a translation,
            // and whether it is a breaking step.
            var viewModel = new ScanningStepViewModel(info.ScanningStep, info.Type);

            if (info.Type == ProgressInfoType.Error || info.Type == ProgressInfoType.Warning)
            {
                (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher)
                    .Invoke(() => { if (IsNewErrorMessage(info) && !StopShowingErrors) { switch (info.Type) { case ProgressInfoType.Error: ListOfFoundErrorsAndWarnings.Insert(0, info); break; case ProgressInfoType.Warning: ListOfFoundErrorsAndWarnings.Add(info); break; } } });

                // A breaking step stops further entries until Back clears the flag. Its own entry
                // is still added, because Invoke runs before the flag is set.
                if (viewModel.IsBreakingStep)
                {
                    StopShowingErrors = true;
                }
            }

            if (info.ScanningStep == ScanningSteps.None)
            {
                Description = info.Message;
            }
            else
            {
                Description = $"[{info.ScanningStep}] {info.Message}";
                // A step with no display name leaves the step text and the progress unchanged.
                if (!viewModel.HasTranslation) return;
                CurrentStepDescription = viewModel.Description;
            }
        }

        private bool IsNewErrorMessage(ProgressInfo info)
        {
            var errorMessage = info.ScanningStep.GetDescription(IsPeripheral);
            // An entry is new when no listed entry has the same scanning step with the same
            // description. So an error and a warning for the same step appear only once.
            return ListOfFoundErrorsAndWarnings.Count(i => i.ScanningStep.Equals(info.ScanningStep) && i.ScanningStep.GetDescription(IsPeripheral).Equals(errorMessage)) == 0;
        }

        private bool StopShowingErrors { get; set; }

        private void Next()
        {
            _pageSequence.Next();
            // The header switches to the result title only on the result page.
            HeaderText = _pageSequence.CurrentPage == ScanAndFixPageIndex.Result ? LanguageResources.ScanAndFix_PrimaryHeading_TitleResult : LanguageResources.ScanAndFix_PrimaryHeading_Title;
        }

        public void ShowResults()
        {
            Next();
        }

        /// <summary>
        /// This is a plain property without change notification, set to false in the constructor.
        /// </summary>
        public bool ShowDetails { get; set; }

        public void ContactSupport()
        {
            _statisticRecorder.Record("troubleshoot.contactsupport.contactsupport");
            // This uses the files from the last scan. Before any scan, the control is built from
            // null and shows no files.
            _eventAggregator.PublishOnUIThread(new OpenDialogMessage(typeof(CustomerSupportViewModel), new LogFileControlViewModel(_packageFiles, ShowMode.Attachments)));
        }
    }
}
