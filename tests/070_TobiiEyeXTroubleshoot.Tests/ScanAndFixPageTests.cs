using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Tobii.EyeX.Troubleshoot.Monitor;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Services;
using Tobii.EyeX.Troubleshoot.Statistics;
using Tobii.EyeX.Troubleshoot.ViewModels;
using Xunit;

namespace Tobii.EyeX.Troubleshoot.Tests
{
    /// <summary>
    /// The Scan &amp; Fix button of the main view and of the issue-type page, on the main view model as
    /// AppBootstrapper registers its services.
    /// </summary>
    public class ScanAndFixPageTests
    {
        /// <summary>Caliburn's WPF WindowManager cannot load under Mono; no window opens on this path.</summary>
        private sealed class NoWindows : IWindowManager
        {
            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
            public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
        }

        [Fact]
        public void Scan_and_fix_opens_from_the_main_view_and_from_the_issue_type_page()
        {
            var eventAggregator = new EventAggregator();
            var main = new TroubleshootMainViewModel(new NoWindows(), eventAggregator, new UsbDevicesAndDriversAnalyser(), new StatisticRecorder(),
                new TobiiApplicationAnalyser(), new StreamEngineAnalyser(), new InteractionEngineAnalyser(), new MonitorAnalyser(), new EyeTrackerInfoService());
            var first = main.ActiveItem;

            main.ScanAndFixClick();
            var fromMain = Assert.IsType<ScanAndFixViewModel>(main.ActiveItem);
            Assert.NotSame(first, fromMain);

            // Back from the scan's first page leads to the issue-type page.
            fromMain.Back();
            Assert.IsType<IssueTypeViewModel>(main.ActiveItem).ScanAndFixClick();
            Assert.NotSame(fromMain, Assert.IsType<ScanAndFixViewModel>(main.ActiveItem));
        }
    }
}
