namespace Tobii.GazeViewer.BlendViews.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// An icon of the window chrome (such as the close icon); its look comes from its style.
    /// </summary>
    public class IconControl : Control
    {
    }
}
