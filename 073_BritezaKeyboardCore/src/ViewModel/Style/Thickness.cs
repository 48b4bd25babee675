namespace Briteza.Keyboard.Core.ViewModel.Style
{
    /// <summary>
    /// A width for each side of a rectangle, e.g. of a key's border.
    /// </summary>
    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }
}
