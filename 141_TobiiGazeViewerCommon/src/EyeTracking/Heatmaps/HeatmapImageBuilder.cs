/*
 * Turns a HeatmapIntensityMap into a frozen Bgra32 bitmap by placing each scaled intensity on a
 * five-stop color ramp. ConstructColors runs once from the constructor and fills parallel color
 * arrays and the matching intensity limits from the threshold and the three configured limits.
 * GenerateImage skips cells at or below the threshold, clamps the rest to 255 and blends the two
 * stops around each value. StopGeneratingImage makes it return null at its next check.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	using Tobii.GazeViewer.Common.Settings;

	public partial class HeatmapImageBuilder
	{
		#region Static stuff
		private static readonly PixelFormat PixelFormat = PixelFormats.Bgra32;
		/// <summary>
		/// Bgra32 has 32 bits per pixel, which gives 4 bytes.
		/// </summary>
		private static readonly int BytesPerPixel = PixelFormat.BitsPerPixel/8;
		#endregion

		#region Instance stuff
		private int[] _reds;
		private int[] _greens;
		private int[] _blues;
		private int[] _alphas;
		private double[] _limits;
		/// <summary>
		/// The smaller of 0.5 and the green limit; cells at or below it are not written.
		/// </summary>
		private double _threshold;

		private bool _stop;

		public HeatmapImageBuilder(ISettingsStore settingsStore)
		{
			var limitGreen = settingsStore.GetValueOrDefault<double>(GazeViewerSettings.HeatmapLimitGreen);
			var limitYellow = settingsStore.GetValueOrDefault<double>(GazeViewerSettings.HeatmapLimitYellow);
			var limitOrange = settingsStore.GetValueOrDefault<double>(GazeViewerSettings.HeatmapLimitOrange);
			var treshold = 0.5;

			ConstructColors(limitGreen, limitYellow, limitOrange, treshold);
		}

		public BitmapSource GenerateImage(HeatmapIntensityMap intensityMap)
		{
			this._stop = false;

			var width = intensityMap.Width;
			var height = intensityMap.Height;
			var lastWidth = width - 1;
			var lastHeight = height - 1;

			if (height < 1 || width < 1)
			{
				return null;
			}

			var frameBuffer = new WriteableBitmap(width, height, 96, 96, PixelFormat, null);
			frameBuffer.Lock();

			for (var x = 0; x <= lastWidth; x++)
			{
				if (this._stop)
				{
					this._stop = false;
					return null;
				}

				for (var y = 0; y <= lastHeight; y++)
				{
					if (this._stop)
					{
						this._stop = false;
						return null;
					}

					// ScalingFactor is applied per cell here, and the stored map is left
					// unchanged.
					var intensity = intensityMap[x, y]*intensityMap.ScalingFactor;

					if (intensity <= this._threshold)
					{
						continue;
					}

					if (intensity > 255)
					{
						intensity = 255;
					}

					int i;

					// Finds the first limit at or above the intensity, stopping at the last index;
					// because the intensity exceeds limits[0], i is always at least 1.
					for (i = 0; (this._limits.Length - i) > 1 && this._limits[i] < intensity; i++)
					{
						if (this._stop)
						{
							this._stop = false;
							return null;
						}
					}

					// Example: limits 0.5, 10, 50, … and intensity 30 give i = 2 and position (30
					// - 10) / (50 - 10) = 0.5, so red is 240 × 0.5 + 116 × 0.5 = 178 and green
					// 209.5, truncated to 209 by the byte cast.
					var position = (intensity - this._limits[i - 1])/(this._limits[i] - this._limits[i - 1]);

					PutPixel(frameBuffer, x, y,
							 (byte) (this._reds[i]*position + this._reds[i - 1]*(1.0 - position)),
							 (byte) (this._greens[i]*position + this._greens[i - 1]*(1.0 - position)),
							 (byte) (this._blues[i]*position + this._blues[i - 1]*(1.0 - position)),
							 (byte) (this._alphas[i]*position + this._alphas[i - 1]*(1.0 - position)));
				}
			}

			// Marks the whole bitmap as changed before unlocking so the new pixels are shown.
			frameBuffer.AddDirtyRect(new Int32Rect(0, 0, width, height));
			frameBuffer.Unlock();
			frameBuffer.Freeze();
			return frameBuffer;
		}

		public void StopGeneratingImage()
		{
			this._stop = true;
		}

		private void ConstructColors(double limitGreen, double limitYellow, double limitOrange, double threshold)
		{
			// The first stop is the green color with alpha 0, so values just above the threshold
			// are nearly transparent and reach full opacity at the green limit.
			var colors = new List<System.Drawing.Color>
			{
				System.Drawing.Color.FromArgb(0, 116, 189, 0),
				System.Drawing.Color.FromArgb(116, 189, 0),
				System.Drawing.Color.FromArgb(240, 230, 0),
				System.Drawing.Color.FromArgb(240, 207, 0),
				System.Drawing.Color.FromArgb(240, 0, 0)
			}.ToArray();

			this._threshold = (threshold > limitGreen) ? limitGreen : threshold;
			threshold = this._threshold;

			this._reds = new int[colors.Length];
			this._greens = new int[colors.Length];
			this._blues = new int[colors.Length];
			this._alphas = new int[colors.Length];

			for (var i = 0; i < colors.Length; i++)
			{
				this._reds[i] = colors[i].R;
				this._greens[i] = colors[i].G;
				this._blues[i] = colors[i].B;
				this._alphas[i] = colors[i].A;
			}

			// Limits match the colors by index, and 255 is the top stop, matching the clamp in
			// GenerateImage.
			this._limits =
				new List<double>
				{
					threshold,
					limitGreen,
					limitYellow,
					limitOrange,
					255
				}.ToArray();
		}
		#endregion
	}
}
