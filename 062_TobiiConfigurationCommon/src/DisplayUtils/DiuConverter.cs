using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;


namespace Tobii.Configuration.Common.DisplayUtils
{   
    /// <summary>
    /// This class is used for converting points from DIU to pixel and pixel to DIU values
    /// </summary>
    public class DiuConverter
    {
        private readonly Matrix _toDeviceMatrix;
        private readonly Matrix _fromDeviceMatrix;

        /// <summary>
        /// DiuConverter constructor
        /// </summary>
        public DiuConverter(Matrix fromDeviceMatrix, Matrix toDeviceMatrix)
        {
            _fromDeviceMatrix = fromDeviceMatrix;
            _toDeviceMatrix = toDeviceMatrix;
        }
        
        /// <summary>
        /// Captures the DPI transforms from a temporary HwndSource once. Later DPI changes are not
        /// reflected in this instance.
        /// </summary>
        public DiuConverter()
        {
            var hwndSource = new HwndSource(new HwndSourceParameters());
            try
            {
                var hwndTarget = hwndSource.CompositionTarget;
                if (hwndTarget == null)
                {
                    throw new System.InvalidOperationException("An invalid visual object was provided; could not extract CompositionTarget.");
                }
                _toDeviceMatrix = hwndTarget.TransformToDevice;
                _fromDeviceMatrix = hwndTarget.TransformFromDevice;
            }
            finally
            {
                // The source is only needed to read the matrices. It is disposed here even when
                // CompositionTarget is null and the constructor throws.
                hwndSource?.Dispose();
            }
        }
        
        /// <summary>
        /// Converts a point in pixel values into a diu point
        /// </summary>
        /// <param name="pixel">The point in pixels</param>
        /// <returns>The point in DIU</returns>
        public Point ConvertPixelToDiu(Point pixel)
        {
            // At a 1.5 scale, pixel (300, 150) becomes (200, 100).
            return _fromDeviceMatrix.Transform(pixel);
        }

        /// <summary>
        /// Converts a diu point into a point in pixel values
        /// </summary>
        /// <param name="point">The point in DIU</param>
        /// <returns>The point in pixels</returns>
        public Point ConvertDiuToPixel(Point point)
        {
            return _toDeviceMatrix.Transform(point);
        }
    }
}
