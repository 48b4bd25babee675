namespace ZalreRia.SharedComponents.Resolution
{
    using System;
    using System.ComponentModel;
    using DisplayAreaHandling;

    /// <summary>
    /// A horizontal margin for the screen named by <see cref="ScreenName"/>:
    /// <see cref="HorizontalBase"/> pixels at a width of 1920, scaled with the screen's width.
    /// </summary>
    public class ResolutionBasedMarginProvider : INotifyPropertyChanged
    {
        private const double ReferenceScreenWidth = 1920;

        private static readonly Lazy<ResolutionBasedMarginProvider> LazyInstance = new Lazy<ResolutionBasedMarginProvider>(() => new ResolutionBasedMarginProvider());

        private string _screenName;
        private double _horizontalBase;

        private ResolutionBasedMarginProvider()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static ResolutionBasedMarginProvider Instance
        {
            get { return LazyInstance.Value; }
        }

        public string ScreenName
        {
            get { return _screenName; }
            set
            {
                _screenName = value;
                Update();
            }
        }

        public double HorizontalBase
        {
            get { return _horizontalBase; }
            set
            {
                _horizontalBase = value;
                Update();
            }
        }

        public double HorizontalMargin { get; private set; }

        private void Update()
        {
            HorizontalMargin = HorizontalBase * ScreenWrapper.FindScreen(ScreenName).Bounds.Width / ReferenceScreenWidth;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
