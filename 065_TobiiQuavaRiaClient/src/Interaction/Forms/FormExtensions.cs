/*
 * Turns a whole WinForms form's interactivity on or off by adding it to, or removing it from, the
 * Regions registry.
 */
using System.Windows.Forms;

namespace Tobii.QuavaRia.Client.Interaction.Forms
{
    public static class FormExtensions
    {
        public static void SetIsInteractive(this Form instance, bool isInteractive)
        {
            if (isInteractive)
                Regions.AddInteractiveForm(instance);
            else
                Regions.RemoveInteractiveForm(instance);
        }
    }
}
