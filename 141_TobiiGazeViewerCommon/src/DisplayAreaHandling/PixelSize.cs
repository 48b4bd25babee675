namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    public struct PixelSize
    {
        public PixelSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
