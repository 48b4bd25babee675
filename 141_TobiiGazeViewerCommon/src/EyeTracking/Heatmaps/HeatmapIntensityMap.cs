/*
 * Stores heatmap intensities in a two-dimensional array indexed [x, y], so Width is dimension 0
 * and Height is dimension 1. HeatmapImageBuilder applies ScalingFactor to each cell and returns
 * null for the 0 × 0 Empty map.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
	using System;

	[Serializable]
	public class HeatmapIntensityMap
	{
		private readonly double[,] _intensityMap;

		public HeatmapIntensityMap(int width, int height)
		{
			this._intensityMap = new double[width, height];
		}

		public static HeatmapIntensityMap Empty
		{
			get { return new HeatmapIntensityMap(0, 0); }
		}

		public int Width
		{
			get { return this._intensityMap.GetLength(0); }
		}

		public int Height
		{
			get { return this._intensityMap.GetLength(1); }
		}

		public double ScalingFactor { get; set; }

		public double this[int x, int y]
		{
			get { return this._intensityMap[x, y]; }
			set { this._intensityMap[x, y] = value; }
		}
	}
}
