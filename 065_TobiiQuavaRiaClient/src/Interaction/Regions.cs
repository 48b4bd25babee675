using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Interaction.Forms;
using Tobii.QuavaRia.Client.Interaction.Wpf;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// Registers the application's interaction regions with the client: any region, Windows Forms controls,
    /// WPF visuals, and forms whose native controls the server may handle itself.
    /// </summary>
    public static class Regions
    {
        private static IRegionManager _regionManager;

        public static IDictionary<InteractionRegionIdentifier, IInteractionRegion> RegisteredRegions
        {
            get { return RegionManager.RegisteredRegions; }
        }

        private static IRegionManager RegionManager
        {
            get
            {
                if (_regionManager == null)
                {
                    throw new InvalidOperationException("Regions has not been initialized or has been disposed.");
                }

                return _regionManager;
            }
        }

        public static void Add(IInteractionRegion region)
        {
            RegionManager.Add(region);
        }

        public static void AddControl(Control control)
        {
            Add(new WinFormsInteractionRegion(new WinFormsInteractionRegionIdentifier(control), TecClient.MpaciErrorReportingService));
        }

        public static void AddVisual(Visual visual)
        {
            Add(new WindowBoundWpfInteractionRegion(new WindowBoundWpfInteractionRegionIdentifier(visual)));
        }

        public static void Remove(InteractionRegionIdentifier regionIdentifier)
        {
            RegionManager.Remove(regionIdentifier);
        }

        public static void Remove(IInteractionRegion region)
        {
            Remove(region.RegionIdentifier);
        }

        public static IInteractionRegion Find(InteractionRegionIdentifier regionIdentifier)
        {
            return RegionManager.Find(regionIdentifier);
        }

        public static IInteractionRegion Find(Control control)
        {
            return Find(new WinFormsInteractionRegionIdentifier(control));
        }

        public static IInteractionRegion Find(Visual visual)
        {
            return Find(new WindowBoundWpfInteractionRegionIdentifier(visual));
        }

        public static void AddInteractiveForm(Form form)
        {
            RegionManager.AddInteractiveWindow(form.Handle);
        }

        public static void RemoveInteractiveForm(Form form)
        {
            RegionManager.RemoveInteractiveWindow(form.Handle);
        }

        public static void PushModalInteractionGroup(DependencyObject group)
        {
            RegionManager.PushModalInteractionGroup(group);
        }

        public static void PopModalInteractionGroup(DependencyObject group)
        {
            RegionManager.PopModalInteractionGroup(group);
        }

        /// <summary>
        /// Starts taking regions; the WPF regions set up before this are registered now.
        /// </summary>
        internal static void Init(IRegionManager regionManager)
        {
            if (regionManager == null)
            {
                throw new ArgumentNullException("regionManager");
            }

            _regionManager = regionManager;
            WindowBoundInteraction.Init();
            ScreenBoundInteraction.Init();
        }

        internal static void Close()
        {
            WindowBoundInteraction.Close();
            ScreenBoundInteraction.Close();
            _regionManager = null;
        }
    }
}
