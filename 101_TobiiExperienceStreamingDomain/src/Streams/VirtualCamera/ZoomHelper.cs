/*
 * Computes crop rectangles in pixels for a camera frame: either a centered crop for a fixed zoom,
 * or a smart crop that covers the user faces plus margins and is never smaller than the fixed
 * zoom. Face coordinates are used as fractions of the image size.
 */
using System;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public static class ZoomHelper
    {
        /// <summary>
        /// users must be non-empty, because Min and Max throw on an empty sequence. For example, a
        /// 1000x500 image with zoomScale 2, zero margins and one face at X 0.375, Y 0.5, W 0.25, H
        /// 0.25 yields 250, 187, 500, 250.
        /// </summary>
        public static Rectangle CalculateSmartZoomValues(float xMargin, float yMargin, float zoomScale, VirtualCameraData virtualCameraData, FaceData[] users)
        {
            // zoomScale becomes the crop's fraction of the frame: 0 gives 1 (no zoom), and 2 gives
            // half.
            zoomScale = zoomScale == 0 ? 1 : 1 / zoomScale;

            var imageWidth = virtualCameraData.ImageWidth;
            var imageHeight = virtualCameraData.ImageHeight;
            AdjustFaces(users);
            var xzoomStartPixel = (int)Math.Max(0, (users.Min(x => x.X - x.Width * xMargin)) * imageWidth);
            var xzoomEndPixel = (int)Math.Min(imageWidth, (users.Max(x => x.X + x.Width + x.Width * xMargin))* imageWidth);
            var yzoomStartPixel = (int)Math.Max(0, (users.Min(x => x.Y - x.Height * yMargin)) * imageHeight);
            var yzoomEndPixel = (int)Math.Min(imageHeight, (users.Max(x => x.Y + x.Height + x.Height * yMargin)) * imageHeight);

            // The crop scale takes the larger of that fraction and the users' span as a fraction
            // of width or height, so a wide group widens the crop.
            var rectScale = Math.Max(zoomScale, Math.Max((float)(xzoomEndPixel - xzoomStartPixel) / imageWidth, (float)(yzoomEndPixel - yzoomStartPixel) / imageHeight));

            var xzoomWidth = (int)(imageWidth * rectScale);
            var xzoomHeight = (int)(imageHeight * rectScale);
            xzoomStartPixel = Math.Max(0, xzoomStartPixel - ((xzoomWidth - (xzoomEndPixel - xzoomStartPixel)) / 2));

            if (xzoomStartPixel + xzoomWidth > imageWidth)
                xzoomStartPixel = imageWidth - xzoomWidth;

            // Only the x start is recentered around the faces; y keeps the top of the span and
            // moves back only if the crop would pass the bottom edge.
            if (yzoomStartPixel + xzoomHeight > imageHeight)
                yzoomStartPixel = imageHeight - xzoomHeight;

            return new Rectangle(xzoomStartPixel, yzoomStartPixel, xzoomWidth, xzoomHeight);
        }

        public static Rectangle CalculateZoomValues(float zoomScale, VirtualCameraData virtualCameraData)
        {
            zoomScale = (zoomScale == 0) ? 1 : 1 / zoomScale;
            float cropValue = (1 - zoomScale) / 2;

            int rectX = (int)(virtualCameraData.ImageWidth * cropValue);
            int rectY = (int)(virtualCameraData.ImageHeight * cropValue);
            int rectW = virtualCameraData.ImageWidth - rectX * 2;
            int rectH = virtualCameraData.ImageHeight - rectY * 2;

            return new Rectangle(rectX, rectY, rectW, rectH);
        }

        /// <summary>
        /// Raises each face's top by half its height while keeping its bottom edge fixed; this
        /// changes the caller's array elements.
        /// </summary>
        private static void AdjustFaces(FaceData[] faces)
        {
            for (int i = 0; i < faces.Length; i++)
            {
                var adjustment = faces[i].Height * 0.5f;
                faces[i].Y -= adjustment;
                faces[i].Height += adjustment;
            }
        }
    }
}
