namespace Briteza.Keyboard.Core.ViewModel.Style
{
    /// <summary>
    /// The space kept between neighbouring keys, across and down.
    /// </summary>
    public struct KeySpacing
    {
        public KeySpacing(double horizontal, double vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public double Horizontal { get; }

        public double Vertical { get; }
    }
}
