/*
 * Drives gaze-over visual states through an attached IsGazeOver flag. Setting the flag on a
 * Control makes its custom GazeEnabledVisualStateManager move the control to a gaze-over or
 * not-gaze-over state. The state names come from that manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tobii.EyeX.Branding.Controls.VisualStateManagers;

namespace Tobii.EyeX.Branding.ThemesExtensions
{
    public static class ControlState
    {
        public static readonly DependencyProperty IsGazeOverProperty =
            DependencyProperty.RegisterAttached("IsGazeOver", typeof (bool), typeof (ControlState),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, IsGazeOverChangedCallback));
        
        public static bool GetIsGazeOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsGazeOverProperty);
        }

        public static void SetIsGazeOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsGazeOverProperty, value);
        }

        /// <summary>
        /// Does nothing for non-Control objects or for controls without a
        /// GazeEnabledVisualStateManager set as their custom visual state manager.
        /// </summary>
        private static void IsGazeOverChangedCallback(DependencyObject dependencyObject, 
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var elem = dependencyObject as Control;
            if (elem == null)
            {
                return;
            }

            var isOver = (bool)dependencyPropertyChangedEventArgs.NewValue;

            var visualStateManager = VisualStateManager.GetCustomVisualStateManager(elem) as GazeEnabledVisualStateManager;

            if (visualStateManager == null) return;

            // The true argument plays the visual transitions defined between the two states.
            VisualStateManager.GoToState(elem, isOver ? visualStateManager.GazeOverStateName : visualStateManager.NotGazeOverStateName, true);
        }
    }
}
