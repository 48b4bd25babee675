using System.Collections.Generic;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.EyeTracking.Integration.Framework;
using IntegrationId = Tobii.EyeTracking.Integration.Framework.IntegrationId;

namespace Tobii.Configuration.TestModules
{
    /// <summary>
    /// A test module that can be used by the test automation system.
    /// </summary>
    public class CalibrationTestModule : ICalibrationStateTestModule
    {
        /// <summary>
        /// The view model is supplied from outside, and its calibration state is read on every
        /// request.
        /// </summary>
        private readonly CalibrationProcessViewModel _calibrationProcessViewModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="calibrationProcessViewModel">The view model to test.</param>
        public CalibrationTestModule(CalibrationProcessViewModel calibrationProcessViewModel)
        {
            this._calibrationProcessViewModel = calibrationProcessViewModel;
        }

        /// <summary>
        /// Gets the items current value. Not used in calibration state.
        /// </summary>
        /// <param name="stateArgs"></param>
        /// <returns>The items current value as a string.</returns>
        public string GetCalibrationState(IEnumerable<object> stateArgs)
        {
            // Any exception while reading the state, including a null view model, is reported to
            // the test system as an invalid argument instead of being passed on.
            string result = string.Empty;
            try
            {
                result = _calibrationProcessViewModel.CalibrationState.ToString();
            }
            catch
            {
                throw new IntegrationException(Result.Error);
            }

            return result;
        }

        /// <summary>
        /// Gets the test module ID.
        /// </summary>
        /// <value>
        /// The test module ID.
        /// </value>
        public string TestModuleId => IntegrationId.TestModule.Calibration;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Intentionally left blank.
        }
    }
}
