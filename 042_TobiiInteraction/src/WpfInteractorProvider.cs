using System.Windows;
using Tobii.Interaction.Model;
using Tobii.Interaction.Wpf;

namespace Tobii.Interaction
{
    /// <summary>
    /// Agent that enables you to track gaze and receive interaction events for objects in your UI.
    /// </summary>
    public class WpfInteractorProvider : WpfInteractorProvider<WpfInteractor>
    {
        /// <summary>Initializes a new instance.</summary>
        public WpfInteractorProvider()
            : base(CreateInteractorInstance)
        { }

        /// <summary>
        /// The agent argument is not used. Every interactor is built from the element and id alone.
        /// </summary>
        private static WpfInteractor CreateInteractorInstance(FrameworkElement element, WpfInteractorAgent<WpfInteractor> sender, string id)
        {
            return new WpfInteractor(element, id);
        }
    }
}
