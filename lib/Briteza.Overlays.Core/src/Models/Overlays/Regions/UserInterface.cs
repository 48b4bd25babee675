namespace Briteza.Overlays.Core.Models.Overlays.Regions
{
    /// <summary>
    /// How a region looks.
    /// </summary>
    public class UserInterface
    {
        public string Label { get; set; }
        public bool ShowLabel { get; set; }
        public bool ShowBackground { get; set; }
        public double Opacity { get; set; } = 1.0;
    }
}
