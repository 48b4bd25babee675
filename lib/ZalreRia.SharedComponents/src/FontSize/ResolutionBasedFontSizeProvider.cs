namespace ZalreRia.SharedComponents.FontSize
{
    using System;
    using System.ComponentModel;
    using DisplayAreaHandling;

    /// <summary>
    /// Font sizes for the screen named by <see cref="ScreenName"/>, growing linearly with its
    /// height (14 at 768 pixels, 22 at 1200); views bind to them.
    /// </summary>
    public class ResolutionBasedFontSizeProvider : INotifyPropertyChanged
    {
        private const double SmallScreenHeight = 768;
        private const double SmallScreenFontSize = 14;
        private const double LargeScreenHeight = 1200;
        private const double LargeScreenFontSize = 22;

        private static readonly Lazy<ResolutionBasedFontSizeProvider> LazyInstance = new Lazy<ResolutionBasedFontSizeProvider>(() => new ResolutionBasedFontSizeProvider());

        private string _screenName;

        private ResolutionBasedFontSizeProvider()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static ResolutionBasedFontSizeProvider Instance
        {
            get { return LazyInstance.Value; }
        }

        public string ScreenName
        {
            get { return _screenName; }
            set
            {
                _screenName = value;
                var height = ScreenWrapper.FindScreen(value).Bounds.Height;
                MediumFontSize = SmallScreenFontSize + (height - SmallScreenHeight) * (LargeScreenFontSize - SmallScreenFontSize) / (LargeScreenHeight - SmallScreenHeight);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public double SmallFontSize
        {
            get { return MediumFontSize * 0.8; }
        }

        public double MediumFontSize { get; private set; }

        public double LargeFontSize
        {
            get { return MediumFontSize * 1.2; }
        }
    }
}
