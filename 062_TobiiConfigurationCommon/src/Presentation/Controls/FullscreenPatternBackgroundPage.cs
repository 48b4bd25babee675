using System.Windows;
using System.Windows.Controls;

namespace Tobii.Configuration.Common.Presentation.Controls
{
    /// <summary>
    /// A full-screen page whose dotted background pattern can be faded through
    /// DottedBackgroundOpacity.
    /// </summary>
    public class FullscreenPatternBackgroundPage : ContentControl
    {
        public static readonly DependencyProperty DottedBackgroundOpacityProperty = DependencyProperty.Register(
            "DottedBackgroundOpacity", typeof(double), typeof(FullscreenPatternBackgroundPage), new PropertyMetadata(1.0));

        public double DottedBackgroundOpacity
        {
            get { return (double)GetValue(DottedBackgroundOpacityProperty); }
            set { SetValue(DottedBackgroundOpacityProperty, value); }
        }
    }
}
