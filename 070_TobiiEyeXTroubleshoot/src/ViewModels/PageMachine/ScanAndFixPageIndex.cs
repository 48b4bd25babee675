/*
 * Names the four pages the scan-and-fix page machine switches between.
 */
namespace Tobii.EyeX.Troubleshoot.ViewModels.PageMachine
{
    public enum ScanAndFixPageIndex
    {
        Intro,
        Working,
        WorkingFast,
        Result
    }
}
