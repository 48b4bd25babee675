/*
 * Exposes a point-cache image source that only this class can set; the constructor leaves it
 * unset.
 */
using System.Windows.Media;
using Tobii.EyeX.Common.Presentation;
using Tobii.EyeX.Common.Presentation.Converters;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class PointCacheImageModel
    {
        public PointCacheImageModel()
        {
        }

        public ImageSource PointCacheImageSource { get; private set; }
    }
}
