namespace ZalreRia.SharedComponents.Localization
{
    using System.Globalization;

    public class CultureChangedEventArgs : System.EventArgs
    {
        public CultureChangedEventArgs(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; private set; }
    }
}
