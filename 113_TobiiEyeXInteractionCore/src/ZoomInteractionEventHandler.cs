namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Framework;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;

  /// <summary>
  /// The zoom direction
  /// </summary>
  public enum ZoomDirection
  {
    ZoomIn,
    ZoomOut
  }

  /// <summary>
  /// The interface for the Zoom Interaction Event Handlers
  /// </summary>
  public interface IZoomInteractionEventHandler
  {
    /// <summary>
    /// Handles the Zoom event.
    /// </summary>
    /// <param name="interactor">The interactor.</param>
    /// <param name="zoomPoint">The zoom point.</param>
    /// <param name="zoomDirection">The zoom direction.</param>
    void HandleZoomEvent(IInteractor interactor, Point zoomPoint, ZoomDirection zoomDirection);

    /// <summary>
    /// Handles the Zoom event sink.
    /// </summary>
    /// <param name="interactorId">The interactor id.</param>
    /// <param name="zoomPoint">The zoom point.</param>
    /// <param name="zoomDirection">The zoom direction.</param>
    void HandleZoomEventSink([SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "It is an accepted Id term.")] string interactorId, Point zoomPoint, ZoomDirection zoomDirection);
  }
}
