namespace Tobii.Experience.Streaming.DeviceAdapter.Calibration
{
  using System.Collections.Generic;
  using JetBrains.Annotations;
  using Tobii.Tech.NETCommon.Mathematics;

  /// <summary>
  /// Collection of <see cref="ICalibrationStimulusPoint"/>s.
  /// </summary>
  [UsedImplicitly]
  internal class CalibrationStimulusPoints : ICalibrationStimulusPoints
  {
    /// <summary>
    /// Adds a calibration point with a 3D position and its
    /// corresponding calibration mapping position for the left and right eyes.
    /// </summary>
    /// <param name="point">The calibration point</param>
    /// <param name="leftStatus">An indicator of the validity of
    /// the collected calibration data for the left eye around
    /// or at this point.</param>
    /// <param name="leftBias">A measure showing the accuracy around or at this point
    /// for the left eye.</param>
    /// <param name="leftPrecision">A measure showing the precision around or at this point
    /// for the left eye.</param>
    /// <param name="rightStatus">An indicator of the validity of
    /// the collected calibration data for the right eye around
    /// or at this point.</param>
    /// <param name="rightBias">A measure showing the accuracy around or at this point
    /// for the right eye.</param>
    /// <param name="rightPrecision">A measure showing the precision around or at this point
    /// for the right eye.</param>
    public void AddPoint(Vector3 point,
      CalibrationStimulusPointStatus leftStatus, float leftBias, float leftPrecision,
      CalibrationStimulusPointStatus rightStatus, float rightBias, float rightPrecision)
    {
      // Bias and precision are stored as given, with no range checks. They share the float type,
      // so swapped arguments still compile; argument order must follow the parameter list.
      _points.Add(new CalibrationStimulusPoint(point, leftStatus, leftBias, leftPrecision, rightStatus, rightBias, rightPrecision));
    }

    /// <summary>
    /// This exposes the live list, so points added later appear to existing holders. Adding a point
    /// during enumeration throws InvalidOperationException.
    /// </summary>
    public IEnumerable<ICalibrationStimulusPoint> Points => _points;

    private List<ICalibrationStimulusPoint> _points = new List<ICalibrationStimulusPoint>();

    /// <summary>
    /// Immutable per-point record. It holds each eye's status, bias and precision exactly as they
    /// were passed to AddPoint.
    /// </summary>
    private class CalibrationStimulusPoint : ICalibrationStimulusPoint
    {
      public CalibrationStimulusPoint(Vector3 point,
        CalibrationStimulusPointStatus leftStatus, float leftBias, float leftPrecision,
        CalibrationStimulusPointStatus rightStatus, float rightBias, float rightPrecision)
      {
        Point = point;
        LeftStatus = leftStatus;
        LeftBias = leftBias;
        LeftPrecision = leftPrecision;
        RightStatus = rightStatus;
        RightBias = rightBias;
        RightPrecision = rightPrecision;
      }

      public Vector3 Point { get; }
      public CalibrationStimulusPointStatus LeftStatus { get; }
      public float LeftBias { get; }
      public float LeftPrecision { get; }
      public CalibrationStimulusPointStatus RightStatus { get; }
      public float RightBias { get; }
      public float RightPrecision { get; }
    }
  }
}
