/*
 * Holds the display state for one gaze visualization: whether it is gazed, its kind, its text and
 * its margin. ShowBehavior copies these from a behavior and converts the margin from pixels to
 * device-independent units using the tracked screen. Each setter raises a change notification only
 * when the value actually changes. In design mode, fixed sample values are returned so the view
 * has something to render.
 */
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Configuration.JustType;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Modules.JustType.ViewModels
{
	internal class JustTypeViewModel : PropertyChangedBase
	{
		private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
		private bool _isGazed;
		private Thickness _visualizationMargin;
		private VisualizationType _visualizationType;
		private string _text;

		public JustTypeViewModel(IEyeTrackingScreenProvider eyeTrackingScreenProvider)
		{
			_eyeTrackingScreenProvider = eyeTrackingScreenProvider;
		}

		public bool IsGazed
		{
			get => _isGazed;
			set
			{
				// Skipping equal values keeps bindings from re-running when ShowBehavior is called
				// repeatedly with the same behavior.
				if (value == _isGazed)
					return;
				_isGazed = value;
				NotifyOfPropertyChange(() => IsGazed);
			}
		}

		public Thickness VisualizationMargin
		{
			get => _visualizationMargin;
			set
			{
				if (value == _visualizationMargin)
					return;
				_visualizationMargin = value;
				NotifyOfPropertyChange(() => VisualizationMargin);
			}
		}

		public VisualizationType VisualizationType
		{
			// At design time this always reports TextHighlight, whatever was stored.
			get => Execute.InDesignMode ? VisualizationType.TextHighlight : _visualizationType;
			set
			{
				if (_visualizationType == value)
					return;
				_visualizationType = value;
				NotifyOfPropertyChange(() => VisualizationType);
			}
		}

		public double StartOpacity
		{
			get
			{
				// Opacity is 1 in the designer so the element is visible there, and 0 at runtime.
				return Execute.InDesignMode ? 1 : 0;
			}
		}
		public string Text
		{
			get => Execute.InDesignMode ? "google.com" : _text;
			set
			{
				if (_text == value)
					return;
				_text = value;
				NotifyOfPropertyChange(() => Text);
			}
		}

		public void ShowBehavior(JustTypeGazeAwareBehavior highlightedBehavior)
		{
			IsGazed = true;
			VisualizationType = highlightedBehavior.VisualizationType;
			Text = highlightedBehavior.Text;
			VisualizationMargin = CalculateDpiAwareThickness(highlightedBehavior.VisualizationMargin);
		}

		/// <summary>
		/// Left and right go through the X conversion and top and bottom through the Y conversion,
		/// because the screen's horizontal and vertical scale factors may differ.
		/// </summary>
		private Thickness CalculateDpiAwareThickness(Thickness thickness)
		{
			var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen();
			return new Thickness(
				trackedScreen.XPixelToDiu(thickness.Left),
				trackedScreen.YPixelToDiu(thickness.Top),
				trackedScreen.XPixelToDiu(thickness.Right),
				trackedScreen.YPixelToDiu(thickness.Bottom));
		}
	}
}
