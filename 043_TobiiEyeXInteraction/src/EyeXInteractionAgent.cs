/*
 * Tracks interactor repositories as locators keyed by string: per-window repositories under the
 * window handle's text and the WPF repository under the key "wpf". A window lookup tries the
 * window's own repository first, then the WPF repository if that one contains the handle, and
 * otherwise returns null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Acceleration.WpfAcceleration;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Interaction
{
    public class EyeXInteractionAgent : LocatorBasedInteractionAgent
    {
        public EyeXInteractionInteractorRepository GetRepositoryFor(string windowHandle)
        {
            IInteractorLocator locator;
            // The as-cast yields null when the stored locator is of another type, so callers see
            // the same null as for a missing key.
            return TryGetLocator(windowHandle, out locator) ? locator as EyeXInteractionInteractorRepository : null;
        }

        public InteractorRepositoryBase GetWpfRepository()
        {
            IInteractorLocator locator;
            return TryGetLocator("wpf", out locator) ? locator as InteractorRepositoryBase : null;
        }

        public void RemoveRepositoryFor(string windowHandle)
        {
            RemoveLocator(windowHandle);
        }

        public async Task<List<IInteractor>> GetInteractors()
        {
            // One fixed wide rectangle instead of per-window bounds, so the query returns
            // interactors anywhere within it.
            var query = Query.Create(Bounds.CreateRectangular(-10000, -10000, 20000, 20000));

            var queryData = await FindInteractorsFromQueryAsync(query);

            return queryData.Interactors;
        }

        public override void Add(InteractorRepositoryBase repository)
        {
            AddLocator(repository);
        }

        public override void RemoveForWindowHandle(string windowHandle)
        {
            RemoveRepositoryFor(windowHandle);
        }

        public override IInteractorLocator GetLocatorForWindow(System.IntPtr windowHandle)
        {
            // The handle is turned into its decimal string, so this only finds repositories stored
            // under that same text form.
            var windowRepository = GetRepositoryFor(windowHandle.ToString());
            if (windowRepository != null)
            {
                return windowRepository;
            }
            var wpfRepository = GetWpfRepository() as WpfAcceleratorRepository;
            if (wpfRepository == null)
            {
                return null;
            }
            if (wpfRepository.Contains(windowHandle))
            {
                return wpfRepository;
            }
            return null;
        }
    }
}
