namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters
{
	using System.Windows;

	using Tobii.GazeViewer.Common.Time;

	/// <summary>
	/// Represents an absolute time interval when gaze data has been fixated on a 
	/// specific position.
	/// </summary>
	public class Fixation
	{
		private readonly Point _normalizedGazePoint;
		private readonly TimeInterval _time;

		public Fixation(Point normalizedGazePoint, TimeInterval time)
		{
			this._normalizedGazePoint = normalizedGazePoint;
			this._time = time;
		}

		/// <remarks>
		/// NormalizedGazePoint is expected to be a normalized point
		/// i.e. both X and Y are in the range 0-1, where (0,0) is the
		/// top left corner
		/// </remarks>
		public Point NormalizedGazePoint
		{
			// NormalizedGazePoint is expected to be a normalized point with X and Y in 0-1 and
			// (0,0) at the top left.
			get { return this._normalizedGazePoint; }
		}

		public TimeInterval Time
		{
			get { return this._time; }
		}
	}
}
