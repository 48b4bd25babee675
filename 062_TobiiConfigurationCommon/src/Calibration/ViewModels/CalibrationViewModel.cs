/*
 * Runs a calibration flow over three page view models (eye positioning, the calibration process
 * and a failure page) by switching CurrentPage in response to their events. Init must be called
 * after construction: it derives the stimuli size and calibration points from the display
 * configuration, attaches the page handlers and shows eye positioning first. Process results are
 * recorded as statistics and then either end the flow through StopCalibration or lead to the
 * failure page, where the user can retry or cancel. StopCalibration raises Completed and, about a
 * second later, CloseWindow. Dispose detaches the handlers and drops the page references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tobii.Configuration.Common.Extensions;
using Tobii.Configuration.Common.Localization;
using Tobii.Configuration.Common.Presentation.Controls;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Size = Tobii.Tech.NETCommon.Mathematics.Size;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.Configuration.Common.Calibration.ViewModels;

public class CalibrationViewModel : PropertyChangedBase
{
	private readonly IStatisticsRecorder _statisticsRecorder;

	private double _targetStimuliSize;

	private CalibrationType _calibrationType;

	private EyesPositioningViewModel _eyesPositioningViewModel;

	private CalibrationProcessFailedResultViewModel _calibrationProcessFailedResultViewModel;

	/// <summary>
	/// Counts retries started from the failure page and is sent as the value of every statistics
	/// record. It is never reset, so it accumulates over the life of this instance.
	/// </summary>
	private int _numberOfRecalibrationRounds;

	/// <summary>
	/// Set in Init from the calibration type; it selects the generated point set and is also passed
	/// into the CalibrationData that StopCalibration reports.
	/// </summary>
	private int _numberOfCalibrationPoints;

	private CalibrationConfiguration _calibrationFlowConfiguration;

	private PropertyChangedBase _currentPage;

	private CalibrationProcessViewModel _calibrationProcessViewModel;

	/// <summary>
	/// Filled by InitCalibrationPoints during Init and copied to a new array each time the process
	/// page activates.
	/// </summary>
	public IEnumerable<Vector2> CalibrationPoints { get; private set; }

	public PropertyChangedBase CurrentPage
	{
		get
		{
			return _currentPage;
		}
		set
		{
			Set(ref _currentPage, value, "CurrentPage");
		}
	}

	[method: ExcludeFromCodeCoverage]
	public event EventHandler<CalibrationResultEventArgs> Completed;

	[method: ExcludeFromCodeCoverage]
	public event EventHandler CloseWindow;

	public CalibrationViewModel(IStatisticsRecorder statisticsRecorder, EyesPositioningViewModel eyesPositioningViewModel, CalibrationProcessViewModel newCalibrationProcessViewModel, CalibrationProcessFailedResultViewModel calibrationProcessFailedResultViewModel)
	{
		_statisticsRecorder = statisticsRecorder;
		_eyesPositioningViewModel = eyesPositioningViewModel;
		_calibrationProcessViewModel = newCalibrationProcessViewModel;
		_calibrationProcessFailedResultViewModel = calibrationProcessFailedResultViewModel;
	}

	/// <summary>
	/// The point count must be assigned before InitCalibrationPoints, which reads it. Handlers are
	/// attached in InitNavigator before the first page is assigned. The G5 check throws only after
	/// the configuration and type fields have already been stored.
	/// </summary>
	public void Init(CalibrationConfiguration calibrationFlowConfiguration, CalibrationType calibrationType)
	{
		this._calibrationFlowConfiguration = calibrationFlowConfiguration;
		this._calibrationType = calibrationType;
		if (this._calibrationFlowConfiguration.EyeTrackerGeneration == "G5")
		{
			throw new InvalidOperationException("Do not support generation G5 trackers.");
		}
		this._numberOfCalibrationPoints = CalibrationHelper.GetNumberOfCalibrationPoints(calibrationType);
		this._targetStimuliSize = CalibrationHelper.GetRecommendedStimuliSize(calibrationFlowConfiguration.DisplaySize);
		InitCalibrationPoints(calibrationFlowConfiguration.DisplaySize, calibrationFlowConfiguration.ScreenBoundsPixels);
		InitNavigator();
		CurrentPage = _eyesPositioningViewModel;
	}

	/// <summary>
	/// Stops both active pages, then raises Completed with the result and the given data (null
	/// unless the result is Success). Because the method is async void, callers continue as soon as
	/// the delay starts, and CloseWindow follows about 1000 ms after Completed.
	/// </summary>
	private async void StopCalibration(CalibrationResult calibrationResult, byte[] calibrationData = null)
	{
		this.LogInfo("CalibrationViewModel: StopCalibration");
		_eyesPositioningViewModel?.Stop();
		_calibrationProcessViewModel?.Stop();
		this.Completed?.Invoke(this, new CalibrationResultEventArgs(calibrationResult, new CalibrationData(calibrationData, _numberOfCalibrationPoints)));
		await Task.Delay(1000);
		this.CloseWindow?.Invoke(this, EventArgs.Empty);
	}

	public void Cancel()
	{
		StopCalibration(CalibrationResult.Aborted);
	}

	/// <summary>
	/// Has no effect while eye positioning is already the current page. The process page is stopped
	/// only if it is the one showing; from the failure page the flow simply switches back.
	/// </summary>
	public void Restart()
	{
		if (!(CurrentPage is EyesPositioningViewModel))
		{
			if (CurrentPage is CalibrationProcessViewModel)
			{
				_calibrationProcessViewModel.Stop();
			}
			CurrentPage = _eyesPositioningViewModel;
		}
	}

	/// <summary>
	/// Detaches every handler that InitNavigator attached, so a disposed instance no longer reacts
	/// to page events, and then clears the references. StopCalibration and Restart use
	/// null-conditional or type checks on these fields.
	/// </summary>
	protected override void Dispose(bool disposeManaged)
	{
		if (_eyesPositioningViewModel != null)
		{
			_eyesPositioningViewModel.Activated -= EyesPositioningViewModelOnActivated;
			_eyesPositioningViewModel.Completed -= EyesPositioningViewModelOnCompleted;
			_eyesPositioningViewModel.Dispose();
			_eyesPositioningViewModel = null;
		}
		if (_calibrationProcessViewModel != null)
		{
			_calibrationProcessViewModel.Activated -= CalibrationProcessViewModelOnActivated;
			_calibrationProcessViewModel.CalibrationCompleted -= CalibrationProcessViewModelOnCalibrationCompleted;
			_calibrationProcessViewModel = null;
		}
		if (_calibrationProcessFailedResultViewModel != null)
		{
			_calibrationProcessFailedResultViewModel.TriedAgain -= CalibrationProcessFailedResultViewModelOnTriedAgain;
			_calibrationProcessFailedResultViewModel.Canceled -= CalibrationProcessFailedResultViewModelOnCanceled;
			_calibrationProcessFailedResultViewModel.Dispose();
			_calibrationProcessFailedResultViewModel = null;
		}
	}

	private void CalibrationProcessViewModelOnActivated(object sender, EventArgs eventArgs)
	{
		// The parameters are rebuilt on every activation, so a retry from the failure page reuses
		// the same configuration, stimuli size and points.
		CalibrationParameters calibrationParameters = new CalibrationParameters(_calibrationFlowConfiguration, _targetStimuliSize, _calibrationType, CalibrationPoints.ToArray());
		_calibrationProcessViewModel.InitCalibrationProcess(calibrationParameters);
	}

	private void CalibrationProcessViewModelOnCalibrationCompleted(object sender, CalibrationProcessEventArgs calibrationProcessEventArgs)
	{
		CalibrationResult result = calibrationProcessEventArgs.Result;
		this.LogInfo(string.Format(CultureInfo.CurrentCulture, "Calibration completed with result : {0}", result));
		switch (result)
		{
		// Any result not listed below is logged above and then ignored: nothing is recorded and
		// the page does not change.
		default:
			return;
		case CalibrationResult.Success:
			_statisticsRecorder.Record("calibration.completed.success", _numberOfRecalibrationRounds);
			CalibrationHelper.LogCalibrationDataInfo(_calibrationProcessViewModel.GetCalibrationPoints(calibrationProcessEventArgs.Calibration));
			StopCalibration(result, calibrationProcessEventArgs.Calibration);
			break;
		case CalibrationResult.AllPointsFailed:
		case CalibrationResult.CalibrationError:
			// The arrow cursor override is restored before the failure page is shown, because the
			// flow stays open here instead of ending.
			Mouse.OverrideCursor = Cursors.Arrow;
			_statisticsRecorder.Record("calibration.completed.failed", _numberOfRecalibrationRounds);
			CurrentPage = _calibrationProcessFailedResultViewModel;
			break;
		// A lost connection shows a message box, then ends the flow without calibration data.
		case CalibrationResult.ConnectionError:
			_statisticsRecorder.Record("calibration.completed.failed", _numberOfRecalibrationRounds);
			ShowErrorMessage();
			StopCalibration(result);
			break;
		case CalibrationResult.Aborted:
			_statisticsRecorder.Record("calibration.canceled", _numberOfRecalibrationRounds);
			StopCalibration(result);
			break;
		}
	}

	private void ShowErrorMessage()
	{
		string calibrationFlow_MessageBody_LostConnection = LanguageResources.CalibrationFlow_MessageBody_LostConnection;
		// If the localized text is missing, nothing is logged or shown, and the caller still ends
		// the flow.
		if (calibrationFlow_MessageBody_LostConnection != null)
		{
			this.LogWarning(string.Format(CultureInfo.CurrentCulture, "CalibrationFlow: Calibration completed with error {0}", calibrationFlow_MessageBody_LostConnection));
			CustomMessageBox.Show(calibrationFlow_MessageBody_LostConnection, LanguageResources.CalibrationFlow_MessageHeading_Error, MessageBoxButton.OK);
		}
	}

	private void InitNavigator()
	{
		_eyesPositioningViewModel.CalibrationType = _calibrationType;
		_eyesPositioningViewModel.EyePositioningCloseStrategy = EyePositioningCloseStrategy.ClosedIfValidEyePosition;
		_eyesPositioningViewModel.Activated += EyesPositioningViewModelOnActivated;
		_eyesPositioningViewModel.Completed += EyesPositioningViewModelOnCompleted;
		_calibrationProcessViewModel.CalibrationType = _calibrationType;
		// The welcome message appears only when a new profile is being created.
		_calibrationProcessViewModel.ShowWelcomeMessage = _calibrationType == CalibrationType.NewProfile;
		_calibrationProcessViewModel.IsIntegrationTypeBuiltInBase = this._calibrationFlowConfiguration.EyeTrackerIntegrationType == EyeTrackerIntegrationType.InternalBase;
		_calibrationProcessViewModel.Activated += CalibrationProcessViewModelOnActivated;
		_calibrationProcessViewModel.CalibrationCompleted += CalibrationProcessViewModelOnCalibrationCompleted;
		_calibrationProcessFailedResultViewModel.TriedAgain += CalibrationProcessFailedResultViewModelOnTriedAgain;
		_calibrationProcessFailedResultViewModel.Canceled += CalibrationProcessFailedResultViewModelOnCanceled;
	}

	/// <summary>
	/// Success moves on to the process page, and Aborted goes through Cancel. Every other value,
	/// listed or not, ends the flow with that result and no data.
	/// </summary>
	private void EyesPositioningViewModelOnCompleted(object sender, CalibrationResult calibrationResult)
	{
		switch (calibrationResult)
		{
		case CalibrationResult.Success:
			CurrentPage = _calibrationProcessViewModel;
			break;
		case CalibrationResult.Aborted:
			Cancel();
			break;
		case CalibrationResult.AllPointsFailed:
		case CalibrationResult.ConnectionError:
		default:
			StopCalibration(calibrationResult);
			break;
		}
	}

	/// <summary>
	/// Starts whichever eye-positioning view model raised the event, not necessarily the stored
	/// field.
	/// </summary>
	private void EyesPositioningViewModelOnActivated(object sender, EventArgs eventArgs)
	{
		(sender as EyesPositioningViewModel).Start();
	}

	private void CalibrationProcessFailedResultViewModelOnTriedAgain(object sender, EventArgs eventArgs)
	{
		// Each retry increments the round counter before the process page is shown again; that
		// page's Activated handler then reinitializes the run.
		_numberOfRecalibrationRounds++;
		CurrentPage = _calibrationProcessViewModel;
	}

	private void CalibrationProcessFailedResultViewModelOnCanceled(object sender, EventArgs eventArgs)
	{
		Cancel();
	}

	/// <summary>
	/// Asks the area calculator for the calibration area within the screen bounds, passing the
	/// display size and 10.0. If that area equals the bounds, or each of its four edges is close to
	/// the matching bound, the generated points are used as they are. Otherwise they are scaled
	/// from the calibration area onto the screen bounds.
	/// </summary>
	private void InitCalibrationPoints(Size monitorSize, Rectangle screenBounds)
	{
		Rectangle calibrationAreaInPixelsFromMonitorSize = CalibrationAreaCalculator.GetCalibrationAreaInPixelsFromMonitorSize(screenBounds, monitorSize, 10.0);
		Vector2[] calibrationPoints = CalibrationHelper.GetCalibrationPoints(_numberOfCalibrationPoints);
		if (screenBounds == calibrationAreaInPixelsFromMonitorSize || (screenBounds.Left.IsCloseTo(calibrationAreaInPixelsFromMonitorSize.Left) && screenBounds.Right.IsCloseTo(calibrationAreaInPixelsFromMonitorSize.Right) && screenBounds.Top.IsCloseTo(calibrationAreaInPixelsFromMonitorSize.Top) && screenBounds.Bottom.IsCloseTo(calibrationAreaInPixelsFromMonitorSize.Bottom)))
		{
			CalibrationPoints = calibrationPoints;
		}
		else
		{
			CalibrationPoints = CalibrationHelper.ScalePoints(calibrationPoints, calibrationAreaInPixelsFromMonitorSize, screenBounds);
		}
	}
}
