/*
 * Code-behind for a window bound to an eye data visualizer. It moves and resizes itself to the
 * visualizer's screen bounds and applies a transparent style once its native handle exists. It
 * also reasserts topmost status on every rendered frame.
 */
using System;
using System.Windows.Media;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Views
{
    public partial class EyeDataVisualizerWindow
    {
        private readonly IEyeDataVisualizer _eyeDataVisualizer;

        public EyeDataVisualizerWindow(IEyeDataVisualizer eyeDataVisualizer)
        {
            _eyeDataVisualizer = eyeDataVisualizer;
            eyeDataVisualizer.ScreenBoundsChanged += OnScreenBoundsChanged;
            DataContext = eyeDataVisualizer;
            InitializeComponent();
            SourceInitialized += (s, e) => this.SetWindowTransparentStyle();
            CompositionTarget.Rendering += CompositionTargetOnRendering;
        }

        private void OnScreenBoundsChanged(object sender, Rectangle r)
        {
            // The incoming bounds are in pixels and are converted to device-independent units for
            // this window before they are used as the WPF position and size.
            var rect = new Tobii.EyeX.Common.Presentation.DisplayHandling.PixelRect(new System.Windows.Rect(r.X, r.Y, r.Width,r.Height)).ToDiuRect(this);
            Top = rect.Top;
            Left = rect.Left;
            Width = rect.Width;
            Height= rect.Height;
        }

        private void CompositionTargetOnRendering(object s, EventArgs e)
        {
            this.SetTopmostStatus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Rendering is a static event, so without this removal the handler would keep the
            // window reachable after it closes.
            CompositionTarget.Rendering -= CompositionTargetOnRendering;
            _eyeDataVisualizer.ScreenBoundsChanged -= OnScreenBoundsChanged;
        }
    }
}
