namespace Briteza.Overlays.Core.Models.Types
{
    /// <summary>
    /// A size; in overlay files relative to the screen (0 to 1 of its width and height).
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString() => $"{Width} x {Height}";
    }
}
