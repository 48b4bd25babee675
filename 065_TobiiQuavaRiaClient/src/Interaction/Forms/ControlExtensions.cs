/*
 * Lets WinForms controls be added to and removed from the shared Regions registry and looked up
 * there; a control counts as an interaction region whenever Regions.Find returns a region for it.
 */
using System.Windows.Forms;

namespace Tobii.QuavaRia.Client.Interaction.Forms
{
    public static class ControlExtensions
    {
        public static void SetIsInteractionRegion(this Control instance, bool isInteractionRegion)
        {
            // Removal builds a fresh identifier, which matches the registered one because WinForms
            // identifiers compare equal by their Control.
            if (isInteractionRegion)
                Regions.AddControl(instance);
            else
                Regions.Remove(new WinFormsInteractionRegionIdentifier(instance));
        }

        public static bool GetIsInteractionRegion(this Control instance)
        {
            return GetInteractionRegion(instance) != null;
        }

        public static IInteractionRegion GetInteractionRegion(this Control instance)
        {
            return Regions.Find(instance);
        }
    }
}
