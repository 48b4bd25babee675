/*
 * Installs registrations into a Caliburn.Micro SimpleContainer supplied by the caller.
 */
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public interface ISimpleContainerInstaller
    {
        void Install(SimpleContainer simpleContainer);
    }
}
