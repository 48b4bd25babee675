namespace Tobii.UpdateNotifier.Presentation
{
    /// <summary>
    /// A view whose controls can be activated by gaze while the eye-tracking host runs.
    /// </summary>
    public interface IGazeActivatableView
    {
        void EnableGazeActivation();
        void DisableGazeActivation();
    }
}
