namespace Tobii.Experience.Streaming.DeviceAdapter.Calibration
{
  using System.Collections.Generic;
  using JetBrains.Annotations;
  using Tobii.Tech.NETCommon.Mathematics;

  /// <summary>
  /// Collection of <see cref="ICalibrationPoint"/>s.
  /// </summary>
  [UsedImplicitly]
  internal class CalibrationPoints : ICalibrationPoints
  {
    /// <summary>
    /// Adds a calibration point with a normalized 2D position and its
    /// corresponding calibration mapping position for the left and right eyes.
    /// </summary>
    /// <param name="point">The normalized 2D calibration point position.</param>
    /// <param name="leftStatus">
    /// An indicator of how valid the left eye was for the
    /// data which was collected around this point.
    /// </param>
    /// <param name="leftMapping">The left eye calibration mapping position.</param>
    /// <param name="rightStatus">
    /// An indicator of how valid the right eye was for the
    /// data which was collected around this point.
    /// </param>
    /// <param name="rightMapping">The right eye calibration mapping position.</param>
    public void AddPoint(Vector2 point,
      CalibrationPointStatus leftStatus, Vector2 leftMapping,
      CalibrationPointStatus rightStatus, Vector2 rightMapping)
    {
      // Points are kept in insertion order, with no validation and no removal of duplicates.
      _points.Add(new CalibrationPoint(point, leftStatus, leftMapping, rightStatus, rightMapping));
    }

    /// <summary>
    /// This exposes the live list, so adding a point while it is being enumerated throws
    /// InvalidOperationException.
    /// </summary>
    public IEnumerable<ICalibrationPoint> Points => _points;

    private List<ICalibrationPoint> _points = new List<ICalibrationPoint>();

    /// <summary>
    /// Immutable per-point record. Its values are fixed when AddPoint is called.
    /// </summary>
    private class CalibrationPoint : ICalibrationPoint
    {
      public CalibrationPoint(Vector2 point,
        CalibrationPointStatus leftStatus, Vector2 leftMapping,
        CalibrationPointStatus rightStatus, Vector2 rightMapping)
      {
        Point = point;
        LeftStatus = leftStatus;
        LeftMapping = leftMapping;
        RightStatus = rightStatus;
        RightMapping = rightMapping;
      }

      public Vector2 Point { get; }
      public CalibrationPointStatus LeftStatus { get; }
      public Vector2 LeftMapping { get; }
      public CalibrationPointStatus RightStatus { get; }
      public Vector2 RightMapping { get; }
    }
  }
}
