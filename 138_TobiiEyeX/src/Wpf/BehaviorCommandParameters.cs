/*
 * Base for command parameters: only subclasses can construct it, and each stores an interactor.
 */
namespace Tobii.Interaction.Wpf
{
    public class BehaviorCommandParameters
    {
        protected BehaviorCommandParameters(WpfInteractor interactor)
        {
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; private set; }
    }
}
