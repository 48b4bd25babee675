namespace Tobii.Configuration.Common.Calibration
{
  /// <summary>
  /// Gaze filter setting for correction of not having used glasses or contact lenses when calibrating.
  /// </summary>
  public enum CorrectiveLens
  {
    /// <summary>Corrected calibration was made with glasses</summary>
    Glasses,

    /// <summary>Corrected calibration was made with contact lenses</summary>
    ContactLenses,

    /// <summary>Calibration was made without the use of glasses or contact lenses and should not be compensated for.</summary>
    None
  }
}
