/*
 * Kinds of eye movement that a filtered gaze sample can be labelled with.
 */
namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public enum EyeMovementType
    {
        NotFound,
        Saccade,
        Fixation,
        SmoothPursuit,
        InvalidDummy
    }
}
