/*
 * Customer support page states plus a two-value display mode choice.
 */
namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public enum CustomerSupportPage
    {
        Form,
        SendRequest,
        ShowResponse
    };

    public enum ShowMode
    {
        Attachments,
        FileList
    };
}
