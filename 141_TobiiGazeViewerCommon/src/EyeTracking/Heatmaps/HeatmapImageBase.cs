/*
 * Holds a heatmap's size and brush and maps one point onto the pixels the brush covers. A subclass
 * calls EnumerateMapPositions with a point. That method clips the brush square, 2*Radius+1 wide,
 * to the map and hands each covered pixel and its brush weight to the callback, which does the
 * actual update.
 */
using System;

namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    public class HeatmapImageBase
    {
        public HeatmapImageBase(int width, int height, HeatmapBrush brush)
        {
            Width = width;
            Height = height;
            Brush = brush;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        protected HeatmapBrush Brush { get; private set; }

        protected void EnumerateMapPositions(int x, int y, Action<int, int, double> updateMapAction)
        {
            // Update all pixels in heatmaps
            int kernelX = 0; 
            int kernelY = 0;
            int xMapFirst = 0;

            // Near the left edge the brush is entered partway: with Radius 2 and x 1, kernelX is 1
            // and map column 0 receives brush column 1. A point so far left that kernelX reaches
            // the brush width touches nothing.
            if (x - Brush.Radius < 0)
            {
				kernelX = Brush.Radius - x;
				if (kernelX >= Brush.Width)
					return;
            }
            else
                xMapFirst = x - Brush.Radius;

            int xMapLast = 0;
            if (x + Brush.Radius >= Width)
            {
				xMapLast = Width - 1;
			}
            else
                xMapLast = x + Brush.Radius;

            int yMapFirst2 = 0;
            if (y - Brush.Radius < 0)
            {
				kernelY = Brush.Radius - y;
				if (kernelY >= Brush.Height)
					return;
                yMapFirst2 = 0;
            }
            else
                yMapFirst2 = y - Brush.Radius;

            int yMapLast2 = 0;
            if (y + Brush.Radius >= Height) 
			{
				yMapLast2 = Height - 1;
			}
			else
				yMapLast2 = y + Brush.Radius;

			// A point wholly beyond the far edge leaves an empty range, so the brush does not
			// touch the map.
			if (yMapFirst2 > yMapLast2)
				return;
			if (xMapFirst > xMapLast)
				return;

			// Brush offsets start at the clipped amount and advance with the map position, which
			// keeps map pixel and brush cell aligned.
			int xBrush = kernelX;
            for (int mapX = xMapFirst; mapX <= xMapLast; mapX++) 
			{
                int yBrush = kernelY;
                for (int mapY = yMapFirst2; mapY <= yMapLast2; mapY++) 
				{
                    updateMapAction(mapX, mapY, Brush[xBrush, yBrush]);
                    yBrush++;
                }
                xBrush++;
            }
        }
    }
}
