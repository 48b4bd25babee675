using System.Windows;
using Tobii.Interaction;
using Tobii.Interaction.Wpf;

namespace Tobii.GazeSelection.FrameworkAbstraction.EyeX
{
    /// <summary>
    /// A minor extension to the default interactor agent which only purpose it is to create
    /// a new instance of the EyeAssistWpfInteractor specialized type-wrapper whenever an
    /// element receives a GazeAware attached property.
    /// </summary>
    public class EyeAssistWpfInteractorAgent : WpfInteractorAgent<EyeAssistWpfInteractor>
    {
        public EyeAssistWpfInteractorAgent(string name, Host host)
            : base(name, new WpfInteractorProvider<EyeAssistWpfInteractor>(CreateInteractorInstance), host)
        {
            // Each new agent replaces the static instance, so the interactor callbacks reach only
            // the most recently constructed agent.
            EyeAssistAgent = this;
        }

        /// <summary>
        /// Gets the EyeAssist interactor agent instance.
        /// </summary>
        public static EyeAssistWpfInteractorAgent EyeAssistAgent { get; private set; }

        /// <summary>
        /// Creates a new instance of a wrapper node whenever a GazeAware
        /// attached property is set on a WPF element.
        /// </summary>
        /// <param name="element">The element that triggered the snapshot to be created.</param>
        /// <param name="sender">The agent that triggered the creation (should always be "this").</param>
        /// <param name="id">Interactor ID</param>
        /// <returns>An interactor instance created from the element.</returns>
        private static EyeAssistWpfInteractor CreateInteractorInstance(FrameworkElement element, WpfInteractorAgent<EyeAssistWpfInteractor> sender, string id)
        {
            // Every interactor this agent creates is an EyeAssistWpfInteractor, which is why the
            // static setters can find one for an element.
            return new EyeAssistWpfInteractor(element, id);
        }
    }
}
