/*
 * Builds a diagnostic support package and logs the versions of installed eye-tracking software for
 * a troubleshooting step. When constructed, it reads three engine states through observers: each
 * state is logged at once if it already holds a valid value, and again whenever it changes. It
 * then reads two registry keys. CollectData records a usage statistic and creates the package on a
 * background task, and the continuation sets IsFinished depending on whether creation threw.
 * OpenFolderCommand opens the directory of the path that package creation stored in
 * OutputFilename.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Commands;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Diagnostics.Logging;
using System.Windows.Input;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.EyeX.Client;
using Tobii.Tech.NETCommon.Logging;
using Microsoft.Win32;
using System.Globalization;
using System.IO;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    public class DataCollectionViewModel : AbstractDiagnoseStepViewModel
    {
        private DiagnosticDataCollector _dataCollector;
        private readonly IContext _context;
        private readonly IStatisticsRecorder _statisticRecorder;

        private string _outputFilename;
        private Uri _outputFileUri;
        private string _successText;
        private bool _isFinished;

        public ICommand GoToSupportCommand { get; set; }
        public ICommand OpenFolderCommand { get; private set; }
        private Uri _supportUri; public Uri SupportUri { get { return _supportUri; } set { if (_supportUri != value) { _supportUri = value; NotifyPropertyChanged("SupportUri"); } } }

        public DataCollectionViewModel(DiagnosticDataCollector dataCollector, IContext context, IStatisticsRecorder statisticRecorder)
        {
            this.LogInfo("DataCollectionViewModel: Initialize");
            _dataCollector = dataCollector;
            _context = context;
            _statisticRecorder = statisticRecorder;
            // _isFinished already defaults to false, so the setter's inequality check means no
            // change notification is raised here.
            IsFinished = false;
            // Must follow the assignment of _context, because each observer created inside is
            // built on that context.
            LogInformationForInstalledSoftware();
            OpenFolderCommand = new DelegateCommand(() => {
                try
                {
                    // For a package at C:\Temp\pkg.zip this yields C:\Temp. If no package exists
                    // yet, OutputFilename is null, GetDirectoryName returns null, and starting the
                    // process fails into the catch below.
                    var folder = Path.GetDirectoryName(OutputFilename);
                    this.LogInfo(string.Format(CultureInfo.InvariantCulture, "DataCollectionViewModel: OpenFolder {0}", folder));
                    // Start can return null when no new process is created, hence the
                    // null-conditional. Dispose only releases the Process object and does not wait
                    // for the window it opened.
                    Process.Start(folder)?.Dispose();
                }
                catch (Exception e)
                {
                    this.LogWarning($"Error when opening data collection folder: {e}");
                }
            });
        }

        public void CollectData()
        {
            // Recorded before the work starts, so the statistic counts every attempt, including
            // ones whose package creation later fails.
            _statisticRecorder.Record("troubleshooter.collectdata");
            // Not awaited, so CollectData returns while the package is still being built.
            CollectDataAsync();
        }

        private void CollectDataAsync()
        {
            Task.Run(() =>
            {
                this.LogInfo("DataCollectionViewModel: BeginCreatingPackage");
                // Runs on a thread-pool thread, so the OutputFilename change notification is
                // raised on that thread rather than the caller's.
                OutputFilename = _dataCollector.CreatePackage();
            }).ContinueWith((task) =>
            {
                this.LogInfo("DataCollectionViewModel: EndCreatingPackage");
                // ContinueWith runs whether CreatePackage succeeded or threw; on failure the
                // exception is logged and the view is not marked finished.
                if (task.IsFaulted)
                {
                    this.LogWarning($"Error when creating data collection package: {task.Exception}");
                    // A later failed attempt resets IsFinished to false even if an earlier attempt
                    // had set it to true.
                    IsFinished = false;
                    return;
                }
                IsFinished = true;
            });
        }

        private void LogInformationForInstalledSoftware()
        {
            var engineVersion = new EngineStateObserver<PropertyBag>(_context, "engine.info.internal");
            engineVersion.Changed += (object sender, EngineStateValue<PropertyBag> value) => { GetVersionsEngineInfoInternal(value); };
            // Before the engine reports, CurrentValue may be null or invalid, so only a valid
            // value is logged immediately and later values arrive through Changed.
            var value1 = engineVersion.CurrentValue != null && engineVersion.CurrentValue.IsValid ? engineVersion.CurrentValue : null;
            if (value1 != null)
            {
                GetVersionsEngineInfoInternal(value1);
            }

            // Same pattern for the eye-tracking device state: log a valid current value now and
            // log again on every change.
            var tobiiInfo = new EngineStateObserver<PropertyBag>(_context, "eyeTracking.info");
            tobiiInfo.Changed += (object sender, EngineStateValue<PropertyBag> value) => { GetVersionsEyeTrackingInfo(value); };
            var value2 = tobiiInfo.CurrentValue != null && tobiiInfo.CurrentValue.IsValid ? tobiiInfo.CurrentValue : null;
            if (value2 != null)
            {
                GetVersionsEyeTrackingInfo(value2);
            }

            // The engine version is observed as a plain string rather than a property bag.
            var engineVersionAsString = new EngineStateObserver<string>(_context, "engine.info.version");
            engineVersionAsString.Changed += (object sender, EngineStateValue<string> value) => { GetEngineVersion(value); };
            var value3 = engineVersionAsString.CurrentValue != null && engineVersionAsString.CurrentValue.IsValid ? engineVersionAsString.CurrentValue : null;
            if (value3 != null)
            {
                GetEngineVersion(value3);
            }
            // Registry details are logged after the engine states, last in the constructor's
            // logging sequence.
            GetBundleInfo();
        }

        private void GetBundleInfo()
        {
            try
            {
                // OpenSubKey returns null for a missing key, so the null-conditionals leave value
                // null. Concatenating null produces a line ending in an empty value, e.g. "Tobii
                // Bundle Family: ".
                using (var root = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Tobii\Bundle"))
                {
                    var value1 = root?.GetValue("Family");
                    string value = value1?.ToString();
                    this.LogInfo("Tobii Bundle Family: " + value);
                }

                using (var root = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Tobii\TobiiUpdater\EyeXBundle"))
                {
                    var value1 = root?.GetValue("Version");
                    string value = value1?.ToString();
                    this.LogInfo("Tobii Bundle Version: " + value);
                }
            }
            catch (Exception e)
            {
                // Both reads share this handler, so if the first key throws, the second key is
                // never read.
                this.LogWarning("Exception when trying to get bundle information from registry - " + e);
            }
        }
        private void GetEngineVersion(EngineStateValue<string> data)
        {
            // Because Changed handlers pass values straight through, an invalid or null update is
            // silently ignored here rather than logged.
            if (data != null && data.IsValid)
            {
                this.LogInfo("Tobii Engine version: " + data.Value);
            }
        }
        private void GetVersionsEyeTrackingInfo(EngineStateValue<PropertyBag> data)
        {
            if (data != null && data.IsValid)
            {
                // Each device property is written as its own log line, so one missing entry does
                // not hide the others.
                this.LogInfo("Tobii Model Name: " + data.Value.GetPropertyValue<string>("modelname"));
                this.LogInfo("Tobii Serial Number: " + data.Value.GetPropertyValue<string>("serialnumber"));
                this.LogInfo("Tobii Firmware Version: " + data.Value.GetPropertyValue<string>("firmwareversion"));
                this.LogInfo("Tobii Controller Core Version: " + data.Value.GetPropertyValue<string>("tobiieyexcontrollercoreversion"));
            }
        }
        private void GetVersionsEngineInfoInternal(EngineStateValue<PropertyBag> data)
        {
            if (data != null && data.IsValid)
            {
                // Five component versions come from the single engine.info.internal property bag.
                this.LogInfo("Tobii Service version: " + data.Value.GetPropertyValue<string>("tobiiserviceversion"));
                this.LogInfo("Tobii Controller Driver version: " + data.Value.GetPropertyValue<string>("tobiieyexcontrollerdriverversion"));
                this.LogInfo("Tobii USB Service version: " + data.Value.GetPropertyValue<string>("tobiiusbserviceversion"));
                this.LogInfo("Tobii EyeX Interaction version: " + data.Value.GetPropertyValue<string>("tobiieyexinteractionversion"));
                this.LogInfo("Tobii EyeX Config version: " + data.Value.GetPropertyValue<string>("tobiieyexconfigversion"));
            }
        }

        /// <summary>
        /// These setters raise PropertyChanged only when the new value differs by !=; for strings
        /// that compares contents, so assigning the same path again raises nothing.
        /// </summary>
        public string OutputFilename { get { return _outputFilename; } set { if (_outputFilename != value) { _outputFilename = value; NotifyPropertyChanged("OutputFilename"); } } }
        public Uri OutputFileUri { get { return _outputFileUri; } set { if (_outputFileUri != value) { _outputFileUri = value; NotifyPropertyChanged("OutputFileUri"); } } }
        public string SuccessText { get { return _successText; } set { if (_successText != value) { _successText = value; NotifyPropertyChanged("SuccessText"); } } }
        public bool IsFinished { get { return _isFinished; } set { if (_isFinished != value) { _isFinished = value; NotifyPropertyChanged("IsFinished"); } } }
    }
}
