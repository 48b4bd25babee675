/*
 * Exposes clearing, adding and removing of interactors by forwarding each call unchanged to the
 * matching InteractorRepositoryBase method. The repository is identified by the id passed through
 * to the base constructor.
 */
namespace Tobii.EyeX.Interaction.Core
{
    using Client;
    using Client.Foundation;

    using EyeX.Framework;

    using System.Collections.Generic;

    public class EyeXInteractionInteractorRepository : InteractorRepositoryBase
    {
        public EyeXInteractionInteractorRepository(string id)
            : base(id)
        {
        }

        public void Clear(IContext context)
        {
            this.ClearInteractors(context);
        }

        public void Add(IEnumerable<IInteractor> interactors)
        {
            this.AddInteractors(interactors);
        }

        public void Remove(string id)
        {
            this.RemoveInteractor(id);
        }
    }
}
