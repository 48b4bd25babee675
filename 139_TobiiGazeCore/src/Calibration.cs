using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal;
using Tobii.Gaze.Core.Internal.DataTypes;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// This type represents a calibration.<br/>
    /// The calibration data can be serialized as a byte[] which can be saved and later used to recreate the calibration.<br/>
    /// </summary>
    public class Calibration
    {
        /// <summary>
        /// Upper bound on the points read back from the native layer; the result buffer is
        /// preallocated at this size.
        /// </summary>
        private const uint MaxCalibrationPointCount = 512;

        private readonly byte[] _data;

        /// <summary>
        /// Creates a Calibration object from serialized data.
        /// </summary>
        public Calibration(byte[] data)
        {
            // Stores the caller's array as given, with no copy and no check, so later changes to
            // that array show through GetData.
            _data = data;
        }

        internal Calibration(IntPtr calibrationBlob)
        {
            // Copies the calibration out of the native blob, so the object does not depend on the
            // blob's lifetime.
            _data = MarshalingHelper.GetCalibrationData(calibrationBlob);
        }

        /// <summary>
        /// This method returns a byte[] that can be saved.<br/>
        /// This byte[] can then be used to construct a Calibration object.
        /// </summary>
        public byte[] GetData()
        {
            // Returns the stored array itself, not a copy.
            return _data;
        }

        /// <summary>
        /// Returns a collection containing each calibration point's true position, map positions and status.
        /// </summary>
        public IEnumerable<CalibrationPointData> GetCalibrationPointDataItems()
        {
            var internalCalibrationPointDataItems = new InternalCalibrationPointData[MaxCalibrationPointCount];

            var internalCalibrationPointDataItemsRead = 0U;
            var internalCalibrationPointStatusItemsRead = 0U;

            // A fresh native calibration is built from the bytes on every call and disposed once
            // the native read returns.
            var internalCalibration = ToInternalCalibration();

            NativeMethods.tobiigaze_get_calibration_point_data_items(
                internalCalibration.DangerousGetHandle(),
                internalCalibrationPointDataItems,
                MaxCalibrationPointCount,
                ref internalCalibrationPointDataItemsRead,
                ref internalCalibrationPointStatusItemsRead);

            internalCalibration.Dispose();

            // The native call's error status comes back through the last ref argument, not through
            // a return value.
            ErrorCode errorCode = ErrorMessage.ConvertToErrorCode(internalCalibrationPointStatusItemsRead);

            if (errorCode != ErrorCode.None)
                throw new EyeTrackerException(errorCode);

            var calibrationPointStatusItems = new List<CalibrationPointData>();

            // Only the first "read" entries of the fixed buffer hold data; the rest stay default.
            for (int i = 0; i < Convert.ToInt32(internalCalibrationPointDataItemsRead); i++)
            {
                calibrationPointStatusItems.Add(TobiiConverter.ToCalibrationPlotItem(internalCalibrationPointDataItems[i]));
            }

            return calibrationPointStatusItems;
        }

        internal InternalCalibration ToInternalCalibration()
        {
            return new InternalCalibration(_data);
        }
    }
}
