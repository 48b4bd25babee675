namespace Tobii.Experience.Streaming.DeviceAdapter.Calibration
{
  using Tobii.Tech.NETCommon.Mathematics;

  /// <summary>
  /// Enumeration of a calibration points status
  /// </summary>
  public enum CalibrationPointStatus
  {
    /// <summary>
    /// No data was collected for this eye at this point or
    /// none of the collected data was good enough to be part of the calibration.
    /// </summary>
    FailedOrInvalid,
    /// <summary>
    /// Data was collected for this eye but at least two calibration data points are required to be able to
    /// determine how valid the data was. This is either due to this point being the only point or
    /// all the other points for this eye being completely invalid.
    /// </summary>
    ValidButNotUsedInCalibration,
    /// <summary>
    /// Data was collected for this eye and was good enough to be part of the calibration.
    /// </summary>
    ValidAndUsedInCalibration
  }

  /// <summary>
  /// Enumeration describing the status of a calibration stimulus point
  /// </summary>
  public enum CalibrationStimulusPointStatus
  {
    /// <summary>
    /// No data was collected for this eye at this point or
    /// none of the collected data was good enough to be part of the calibration.
    /// </summary>
    FailedOrInvalid,
    /// <summary>
    /// Data was collected for this eye but was not good enough to be part of the calibration.
    /// </summary>
    ValidNotUsed,
    /// <summary>
    /// Data was collected for this eye and was good enough to be part of the calibration.
    /// </summary>
    ValidUsed
  }

  /// <summary>
  /// Calibration object for encapsulating calibration data.
  /// </summary>
  public interface ICalibration
  {
    /// <summary>
    /// Retrieves the calibration result data from the device for persistent
    /// storage of the calibration.
    /// </summary>
    /// <param name="calibration">
    /// Retrieves the calibration buffer. Use the FCalibrationDataFree function
    /// to free this buffer when done.
    /// </param>
    /// <returns>
    /// ResultCode.Success if retrieve was successful
    /// ResultCode.Internal if an internal error occurred
    /// </returns>
    ResultCode CalibrationRetrieve(out byte[] calibration);

    /// <summary>
    /// Get the stimulus points which was used when performing the last
    /// successful calibration.
    /// </summary>
    /// <param name="stimulusPoints">Stimulus points collection. Use the FCalibrationDataFree
    /// function to free this resource when done if successful. Use the FCalibrationStimulusPointsFree
    /// if not successful to free the buffer</param>
    /// <returns>
    /// ResultCode.Success if the call was successful and the out parameter
    /// "stimulusPoints" is valid and contains the actual stimulus point information.
    /// ResultCode.InvalidParameter if a pointer to the actual FStimulusPoints object is NULL
    /// ResultCode.Internal if an internal error occurs, or an invalid status in FStimulusPoints (in C layer - not returned)
    /// Hence, the out parameter "stimulusPoints" contains a NULL-pointer.
    /// </returns>
    ResultCode CalibrationGetStimulusPoints(out ICalibrationStimulusPoints stimulusPoints);

    /// <summary>
    /// Parses the calibration result stored in binary array returned by a previous
    /// call to FCalibrationRetrieve
    /// (e.g., read from a file).
    /// </summary>
    /// <param name="calibration">The binary calibration result data</param>
    /// <param name="calibrationPointsResult">Calibration points collection object to the calibration points containing
    /// the normalized 2D calibration point data - the expected 2D position
    /// (ideal view point), validity and achieved 2D calibration point positions
    /// (aka mapping). Use the FCalibrationDataFree function to release the
    /// calibration points buffer. See the calibration points object for information</param>
    /// <returns>
    /// ResultCode.Success if the calibration retrieval was successful
    /// ResultCode.Internal if an internal error occurred
    /// </returns>
    ResultCode CalibrationParse(byte[] calibration, out ICalibrationPoints calibrationPointsResult);
  }

  /// <summary>
  /// Calibration point interface.
  /// </summary>
  public interface ICalibrationPoint
  {
    /// <summary>
    /// The normalized 2D calibration point position.
    /// </summary>
    Vector2 Point { get; }

    /// <summary>
    /// An indicator of how valid the left eye was for the
    /// data which was collected around this point.
    /// </summary>
    CalibrationPointStatus LeftStatus { get; }
    /// <summary>
    /// The left eye calibration mapping position.
    /// </summary>
    Vector2 LeftMapping { get; }

    /// <summary>
    /// An indicator of how valid the right eye was for the
    /// data which was collected around this point.
    /// </summary>
    CalibrationPointStatus RightStatus { get; }
    /// <summary>
    /// The right eye calibration mapping position.
    /// </summary>
    Vector2 RightMapping { get; }
  }

  /// <summary>
  /// Collection of <see cref="ICalibrationPoint"/>s.
  /// </summary>
  public interface ICalibrationPoints
  {
    /// <summary>
    /// Gets the points.
    /// </summary>
    /// <value>
    /// The points.
    /// </value>
    System.Collections.Generic.IEnumerable<ICalibrationPoint> Points { get; }
  }

  /// <summary>
  /// Calibration stimulus point object for encapsulating calibration stimulus point data.
  /// </summary>
  public interface ICalibrationStimulusPoint
  {
    /// <summary>
    /// The calibration point.
    /// </summary>
    Vector3 Point { get; }

    /// <summary>
    /// An indicator of the validity of
    /// the collected calibration data for the left eye around
    /// or at this point.
    /// </summary>
    CalibrationStimulusPointStatus LeftStatus { get; }
    /// <summary>
    /// A measure showing the accuracy around or at this point
    /// for the left eye.
    /// </summary>
    float LeftBias { get; }
    /// <summary>
    /// A measure showing the precision around or at this point
    /// for the left eye.
    /// </summary>
    float LeftPrecision { get; }

    /// <summary>
    /// An indicator of the validity of
    /// the collected calibration data for the right eye around
    /// or at this point.
    /// </summary>
    CalibrationStimulusPointStatus RightStatus { get; }
    /// <summary>
    /// A measure showing the accuracy around or at this point
    /// for the right eye.
    /// </summary>
    float RightBias { get; }
    /// <summary>
    /// A measure showing the precision around or at this point
    /// for the right eye.
    /// </summary>
    float RightPrecision { get; }
  }

  /// <summary>
  /// Collection of <see cref="ICalibrationStimulusPoint"/>s.
  /// </summary>
  public interface ICalibrationStimulusPoints
  {
    /// <summary>
    /// Gets the points.
    /// </summary>
    /// <value>
    /// The points.
    /// </value>
    System.Collections.Generic.IEnumerable<ICalibrationStimulusPoint> Points { get; }
  }

  /// <summary>
  /// Configurable calibration object.
  /// </summary>
  public interface IConfigurableCalibration : ICalibration
  {
    /// <summary>
    /// Collect calibration data for a 2D point.
    /// </summary>
    /// <param name="point2D">The normalised point position to collect calibration data for.</param>
    /// <returns>
    /// ResultCode.Success if the collection was successfully completed.
    /// ResultCode.InvalidParameter if any of the parameters are out of range.
    /// ResultCode.Internal if internal error occurred.
    /// </returns>
    ResultCode CalibrationCollectData(Vector2 point2D);

    /// <summary>
    /// Start a calibration.
    /// </summary>
    /// <param name="eyes">Eye(s) to perform the calibration for.</param>
    /// <returns>
    /// ResultCode.Success if the calibration was successfully started.
    /// ResultCode.InvalidParameter if any of the parameters are out of range.
    /// ResultCode.AlreadyStarted if a calibration is already started on this device.
    /// ResultCode.Busy there's another FGTCalibration* method currently running (possibly from another process).
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationStart(TrackedEyes.TrackedEyes eyes);

    /// <summary>
    /// Stop an already started calibration. Any collected data that has not been canceled
    /// with FGTCalibrationDiscardData and not yet been applied with FGTCalibrationApply is lost.
    /// </summary>
    /// <returns>
    /// ResultCode.Success if the calibration was stopped (and any unapplied data was lost).
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationStop();

    /// <summary>
    /// Clears any previously added calibration points.
    /// Starts a new calibration procedure.
    /// </summary>
    /// <returns>
    /// ResultCode.Success if the calibration was cleared.
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationClear();

    /// <summary>
    /// Compute a calibration from data that has previously been collected.
    /// Use FGTCalibrationRetrieve to retrieve the resulting calibration data (e.g. for saving to disk/file system).
    /// </summary>
    /// <returns>
    /// ResultCode.Success if calibration computation and application was successful.
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationComputeAndApply();

    /// <summary>
    /// Apply a previously retrieved calibration.
    /// </summary>
    /// <param name="calibration">The calibration to apply.</param>
    /// <returns>
    /// ResultCode.Success if calibration application was successful.
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationApply(byte[] calibration);

    /// <summary>
    /// Discard already collected data for a 2D point.
    /// </summary>
    /// <param name="point2D">The point to discard collected calibration data.</param>
    /// <returns>
    /// ResultCode.Success if the calibration next point was successfully retrieved.
    /// ResultCode.InvalidParameter if any of the parameters are out of range.
    /// ResultCode.Internal if an internal error occurred.
    /// </returns>
    ResultCode CalibrationDiscardData(Vector2 point2D);
  }
}
