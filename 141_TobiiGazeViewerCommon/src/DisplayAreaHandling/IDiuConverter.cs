namespace Tobii.GazeViewer.Common.DisplayAreaHandling
{
    public interface IDiuConverter
    {
        double ConvertPixelToDiu(double pixel);

        double ConvertDiuToPixel(double diu);
    }
}
