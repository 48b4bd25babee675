#region

using System;
using System.ComponentModel;
using System.Windows;
using Tobii.EyeX.Interaction.TemporaryCommon;

#endregion

namespace Tobii.EyeX.Interaction.UI.Common.Controls
{
    public class OverlayWindow : EyeTrackedWindow
    {
        /// <summary>
        /// This parameterless constructor exists only for the designer. Outside design mode it
        /// always throws.
        /// </summary>
        public OverlayWindow()
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                throw new Exception("You were trying to invoke a design time constructor during execution.");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayWindow"/> class.
        /// </summary>
        /// <param name="eyeTrackingScreenProvider">Provides the screen used for eye tracking.</param>
        /// <param name="isFullScreen">
        /// A value indicating whether or not the window should take up
        /// the whole screen. If <b>false</b>, the window will be sized to fit the content.
        /// </param>
        /// <param name="useFullTransparency">
        /// A value indicating whether the transparent window style is applied when the window is loaded.
        /// </param>
        public OverlayWindow(IEyeTrackingScreenProvider eyeTrackingScreenProvider, bool isFullScreen = true, bool useFullTransparency = true) : base(eyeTrackingScreenProvider)
        {
            // WPF requires WindowStyle.None when AllowsTransparency is true. Both must be set
            // before the window is shown.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;

            ShowInTaskbar = false;
            // The overlay never takes focus when shown, so input stays with the application
            // underneath.
            ShowActivated = false;
            Topmost = true;
            Background = null;
            // WPF hit testing is turned off here. Clicks reach other windows only through the
            // transparent style applied on Loaded.
            IsHitTestVisible = false;
            IsFullScreen = isFullScreen;

            // These calls run on Loaded because they act on the window after it has been created.
            // Topmost status is reapplied every time, even when transparency is not requested.
            Loaded += (s, e) =>
            {
                if (useFullTransparency)
                {
                    this.SetWindowTransparentStyle();
                }

                this.SetTopmostStatus();
            };

            
        }
   
    }
}
