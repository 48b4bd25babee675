using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using EyeXFramework;
using Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.Licensing;
using Tobii.GazeViewer.Common.ScreenCapture;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.Common.Statistics;
using Tobii.GazeViewer.Common.Time;
using Tobii.GazeViewer.InputMethods.MouseTracking;
using Tobii.GazeViewer.LiveGaze.ViewModels;
using Tobii.GazeViewer.Recorder;
using Tobii.GazeViewer.Recorder.Monitor;
using Tobii.GazeViewer.TecSuiteInteraction;
using Tobii.GazeViewer.Visualization;
using Tobii.GazeViewer.Visualization.ViewModels;
using Tobii.Statistics.Client.Common.Sessions;
using ZalreRia.SharedComponents.Application;
using ZalreRia.SharedComponents.Computer;
using ZalreRia.SharedComponents.EyeTrackerDevices;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeViewer.Startup
{
	public class App : Application, IDisposable, ISingleInstanceApplication
	{
		private readonly List<IDisposable> _disposableReferences = new List<IDisposable>();

		private DispatcherWrapper _dispatcherWrapper;
		private IDisplayAreaProvider _displayAreaProvider;
		private IDataRecorder _dataRecorder;
		private ArgumentInputDispatcher _argumentInputDispatcher;
		private ControllerViewModel _recorderPanelViewModel;
		private VisualizationWindowViewModel _visualizationPanelViewModel;
		private SettingsWindowViewModel _settingsViewModel;
		private ViewController _viewController;
		private LocalizedResourceManager _localizedResourceManager;
		private bool _disposed;
		private GazeViewerLicensingStrategy _gazeViewerLicensingStrategy;
		private TabletModeListener _tabletModeListener;
		private CompositePassCondition _fundedEyeMobilePlusPassCondition;
		private DevicePassCondition _iseriesPassCondition;
		private EyeTrackerDevicePassCondition _pceye5Condition;

		private IDispatcherWrapper DispatcherWrapper { get { return _dispatcherWrapper ?? (_dispatcherWrapper = new DispatcherWrapper(Dispatcher)); } }
		private IDisplayAreaProvider DisplayAreaProvider { get { return _displayAreaProvider ?? (_displayAreaProvider = new DisplayAreaProvider(DispatcherWrapper)); } }
		private string ApplicationName { get { return _localizedResourceManager.GetTranslation("Application.GazeViewer.Name"); } }
		private string FatalError { get { return string.Format(CultureInfo.InvariantCulture, _localizedResourceManager.GetTranslation("Error.Fatal"), ApplicationName, _localizedResourceManager.GetTranslation("Company.Name")); } }
		private string MissingEngineOrServerError { get { return string.Format(CultureInfo.InvariantCulture, _localizedResourceManager.GetTranslation("Error.Missing.EngineOrServer"), _localizedResourceManager.GetTranslation("Application.EyeX.Name"), _localizedResourceManager.GetTranslation("Application.TGIS.Name")); } }

		public void ProcessArguments(bool isForwarding, string[] args)
		{
			var launchDetails = LaunchDetails.Parse(args);
			if (!string.IsNullOrWhiteSpace(launchDetails.Language))
			{
				_localizedResourceManager.ApplyResources(new CultureInfo(launchDetails.Language), Current.Resources);
			}
		}

		public void Shutdown()
		{
			Log.Info("Shutting down application");

			StatisticsProxy.Instance.Record("app.shutdown", Level.GeneralStats);

			_argumentInputDispatcher.Close();

			base.Shutdown(); // (avoid ambiguous reference with ISingleInstanceApplication.Shutdown)

			if (!_disposed)
				Dispose();

			Utilities.EmptyDirectory(Utilities.BaseAudioFileDirectoryName);
			Utilities.EmptyDirectory(Utilities.BaseImagesDirectoryName);
		}

		int ISingleInstanceApplication.Run()
		{
			return Run();
		}

		public void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher)
		{
			Log.Debug("InitializeArgumentInputDispatching");
			_argumentInputDispatcher = dispatcher;
			_argumentInputDispatcher.Open();
			_argumentInputDispatcher.ArgumentInputReceived += ArgumentInputDispatcherArgumentInputReceivedHandler;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				// Dispose managed resources
				_displayAreaProvider?.Dispose();
				_dataRecorder?.Dispose();
				_recorderPanelViewModel?.Dispose();
				_visualizationPanelViewModel?.Dispose();
				_viewController?.Dispose();
				_tabletModeListener?.Dispose();
				_fundedEyeMobilePlusPassCondition?.Dispose();
				_iseriesPassCondition?.Dispose();

				if (_gazeViewerLicensingStrategy != null)
				{
					_gazeViewerLicensingStrategy.LicenseRequested -= GazeViewerLicensingStrategyOnLicenseRequested;
					_gazeViewerLicensingStrategy.ShutdownRequested -= GazeViewerLicensingStrategyOnShutdownRequested;
					_gazeViewerLicensingStrategy.LicensingWindowClosed -= GazeViewerLicensingStrategyOnLicensingWindowClosed;
					_gazeViewerLicensingStrategy.Dispose();
				}

				ScreenshotPropertiesList.Instance.Dispose();
				LowLevelKeyboardHook.Instance.Dispose();

				RecordingMonitor.Instance.Dispose();

				try
				{
					foreach (var disposable in _disposableReferences)
						disposable.Dispose();
				}
				catch (CommunicationObjectAbortedException e)
				{
					Log.Error("An error occurred when disposing", e);
				}
				_disposableReferences.Clear();
			}

			_disposed = true;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			SettingsStorageHandler.SynchronizeSettingsFileWithSettingsStore(SettingsStore.Instance);

			Log.ErrorReportingService.Level = SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.LogLevel);
			Log.Info(string.Format(CultureInfo.InvariantCulture, "Setting log level to: {0}", Log.ErrorReportingService.Level));

			StatisticsProxy.Instance.Initialize();

			Utilities.EmptyDirectory(Utilities.BaseAudioFileDirectoryName);
			Utilities.EmptyDirectory(Utilities.BaseImagesDirectoryName);

			_localizedResourceManager = LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager;

			ShutdownMode = ShutdownMode.OnExplicitShutdown;

#if !DEBUG
			DispatcherUnhandledException += UnhandledException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
#endif

			var launchDetails = LaunchDetails.Parse(e.Args);
			if (!string.IsNullOrWhiteSpace(launchDetails.Language))
			{
				_localizedResourceManager.ApplyResources(new CultureInfo(launchDetails.Language), Current.Resources);
			}

			ISourceContext sourceContext;
			var launchDetailsSourceContext = launchDetails.SourceContext;
			switch (launchDetailsSourceContext)
			{
				case SourceContext.Mouse:
					Log.Info("Running with mouse tracking");

					StatisticsProxy.Instance.Record("source.context", Level.GeneralStats, "Mouse");
					sourceContext = new MouseSourceContext(DispatcherWrapper);
					break;

				case SourceContext.EyeX:
					Log.Info("EyeX is available, using EyeX as source of gaze data.");

					StatisticsProxy.Instance.Record("source.context", Level.GeneralStats, "EyeX");
					var eyeXSourceContext = new EyeXSourceContext(DispatcherWrapper);
					eyeXSourceContext.Init();
					_disposableReferences.Add(eyeXSourceContext);

					sourceContext = eyeXSourceContext;
					break;

				case SourceContext.Tec:
					Log.Info("TecClient is available, using as source of gaze data.");

					StatisticsProxy.Instance.Record("source.context", Level.GeneralStats, "Tec");
					var tecSourceContext = new TecSourceContext(DispatcherWrapper);
					tecSourceContext.Init();
					_disposableReferences.Add(tecSourceContext);


					sourceContext = tecSourceContext;
					break;

				default:
					Log.Info("No engine to use as gaze data source - shutting down.");

					StatisticsProxy.Instance.Record("source.context", Level.GeneralStats, "None");
					MessageBox.Show(MissingEngineOrServerError, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
					Shutdown();
					return;
			}

			var timeProvider = sourceContext.TimeProvider;
			var gazeRecorder = sourceContext.GazeRecorder;
			var fixationRecorder = sourceContext.FixationRecorder;
			var userNameProvider = sourceContext.UserNameProvider;

			_dataRecorder = new DataRecorder(
				SettingsStore.Instance,
				gazeRecorder,
				DisplayAreaProvider,
				fixationRecorder,
				userNameProvider,
				timeProvider);

			var liveGazeViewModel = new LiveGazeViewModel(sourceContext.CoordinateProvider);

			_visualizationPanelViewModel = new VisualizationWindowViewModel(
				SettingsStore.Instance,
				_dataRecorder,
				Current.Dispatcher,
				DisplayAreaProvider,
				liveGazeViewModel,
				timeProvider,
				new VisualizationWindowView(),
				_localizedResourceManager);

			var controllerWindow = new ControllerWindow();
			_recorderPanelViewModel = new ControllerViewModel(_dataRecorder, liveGazeViewModel, userNameProvider, controllerWindow);

			controllerWindow.DataContext = _recorderPanelViewModel;

			_recorderPanelViewModel.WindowState = WindowState.Normal;
			_recorderPanelViewModel.Left = 100;
			_recorderPanelViewModel.Top = 100;

			InitializeLicensing(sourceContext);

			_settingsViewModel = new SettingsWindowViewModel(new SettingsWindow(), launchDetailsSourceContext);

			_viewController = new ViewController(
				Application.Current.Dispatcher,
				_recorderPanelViewModel,
				_visualizationPanelViewModel,
				_settingsViewModel,
				liveGazeViewModel,
				launchDetailsSourceContext,
				DisplayAreaProvider);
			_viewController.ShutdownApplicationRequested += (sender, args) => { Shutdown(); };
			_viewController.ShowLicensingWindowRequested +=
				(sender, args) =>
				{
					_gazeViewerLicensingStrategy?.ShowLicensingWindow(true);
				};

			_tabletModeListener = new TabletModeListener();
			_tabletModeListener.TabletModeSettingsChanged += TabletModeListenerOnTabletModeSettingsChanged;

			var eyexContext = sourceContext as EyeXSourceContext;
			if (eyexContext != null)
			{
				// Start the live gaze view with the same screen id tracked from EyeX Engine
				if (eyexContext.TrackedScreenDeviceName != null)
					EyexContextOnTrackedScreenChanged(eyexContext, new TrackedScreenChangedEventArgs(eyexContext.TrackedScreenDeviceName));

				// If the tracked screen is changed reload the live gaze view to show with the new tracked screen Id.
				eyexContext.TrackedScreenChanged += EyexContextOnTrackedScreenChanged;
			}

			Log.Info("Application is started");
			StatisticsProxy.Instance.Record("app.start", Level.GeneralStats);

			UpdateIsChangeLicenseEnabled();

			_gazeViewerLicensingStrategy.CheckConditions();
		}

		private void InitializeLicensing(ISourceContext sourceContext)
		{
			var eyeTrackerIdentificationProvider = sourceContext.EyeTrackerIdentificationProvider;

			var licensingManager = new LicensingManager();
			var licensingInformationProvider = new LicensingInformationProvider(eyeTrackerIdentificationProvider);

			var passCondition = new LicensePassCondition(licensingManager, QlmLicenseProduct.TobiiGazeViewer);
			_iseriesPassCondition = new DevicePassCondition(DeviceType.Satellite);
			_iseriesPassCondition.ConditionChanged += (sender, args) =>
			{
				UpdateIsChangeLicenseEnabled();
			};

			// OEM Deployments
			_pceye5Condition = new EyeTrackerDevicePassCondition(licensingInformationProvider, EyeTrackerDeviceHelper.PCEye5);
			var pcWithEyeMobilePlusPassCondition = new ComputerSystemPassCondition(ComputerSystem.Laptop);
			var eyeMobilePlus5Condition = new EyeTrackerDevicePassCondition(licensingInformationProvider, EyeTrackerDeviceHelper.EyeMobilePlus);
			var tablet8SE = new OemDeploymentPassCondition();

			_fundedEyeMobilePlusPassCondition = new CompositePassCondition(pcWithEyeMobilePlusPassCondition, eyeMobilePlus5Condition, tablet8SE);
			_fundedEyeMobilePlusPassCondition.ConditionChanged += (sender, args) =>
			{
				UpdateIsChangeLicenseEnabled();
			};

			_gazeViewerLicensingStrategy = new GazeViewerLicensingStrategy(licensingManager, passCondition, _iseriesPassCondition, _pceye5Condition, _fundedEyeMobilePlusPassCondition);

			_gazeViewerLicensingStrategy.LicenseRequested += GazeViewerLicensingStrategyOnLicenseRequested;
			_gazeViewerLicensingStrategy.ShutdownRequested += GazeViewerLicensingStrategyOnShutdownRequested;
			_gazeViewerLicensingStrategy.LicensingWindowClosed += GazeViewerLicensingStrategyOnLicensingWindowClosed;
		}

		private void UpdateIsChangeLicenseEnabled()
		{
			_settingsViewModel.IsChangeLicenseEnabled = !(_iseriesPassCondition.IsPass == true || _fundedEyeMobilePlusPassCondition.IsPass == true);
		}

		private void GazeViewerLicensingStrategyOnLicensingWindowClosed(object sender, EventArgs e)
		{
			// If not a licensed user, the licensing window should be handling by the licensing strategy instead

			// If not licensed and in License mode, show License view before showing live view
			if (_viewController.CurrentWindow == Tobii.GazeViewer.Visualization.Window.License)
			{
				_viewController.ShowWindow();
			}
			else if (_gazeViewerLicensingStrategy.IsLicensed == false)
			{
				_gazeViewerLicensingStrategy.ShowLicensingWindow(true);
			}
		}

		private void GazeViewerLicensingStrategyOnLicenseRequested(object o, LicenseRequestedEventArgs args)
		{
			if (!args.RequestLicense)
			{
				// Unsubscribe from this event so that the licensing main window is not shown after closing it.
				_gazeViewerLicensingStrategy.LicenseRequested -= GazeViewerLicensingStrategyOnLicenseRequested;
				_gazeViewerLicensingStrategy.HideLicensingWindow();

				// Show live gaze view
				_viewController.ShowWindow();
			}
			else if (!_gazeViewerLicensingStrategy.IsLicensingWindowVisible)
			{
				// Show main window with license info since open license.
				_gazeViewerLicensingStrategy.ShowLicensingWindow(false);
			}
		}

		private void GazeViewerLicensingStrategyOnShutdownRequested(object sender, EventArgs e)
		{
			Shutdown();
		}

		private void TabletModeListenerOnTabletModeSettingsChanged(object sender, EventArgs e)
		{
			if (_gazeViewerLicensingStrategy != null && _gazeViewerLicensingStrategy.IsLicensingWindowVisible)
			{
				// Bring the window to top after the window is shrinked.
				_gazeViewerLicensingStrategy.BringWindowToTop();
			}
		}

		private void OnUnhandledException(string message, Exception ex)
		{
			MessageBox.Show(FatalError, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
			Log.Fatal(message, ex);
		}

		private void UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			OnUnhandledException("Fatal unhandled exception in dispatcher", e.Exception);
		}

		private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			OnUnhandledException("Fatal unhandled exception in current application domain", e.ExceptionObject as Exception);
		}

		private void EyexContextOnTrackedScreenChanged(object sender, TrackedScreenChangedEventArgs trackedScreenChangedEventArgs)
		{
			DisplayAreaProvider.ScreenDeviceName = trackedScreenChangedEventArgs.TrackedScreenDeviceName;

			//  This needs to be set so first screen is correctly updated
			ScreenDpiProvider.ScreenToProvideFrom = trackedScreenChangedEventArgs.TrackedScreenDeviceName;
			_viewController.RefreshLiveGazeViewWindow();
		}

		private void ArgumentInputDispatcherArgumentInputReceivedHandler(object sender, ArgumentInputReceivedEventArgs e)
		{
			ProcessArguments(true, e.Arguments.ToArray());
		}
	}
}
