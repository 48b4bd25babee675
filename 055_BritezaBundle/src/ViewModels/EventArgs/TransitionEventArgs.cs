/*
 * Carries the target state name for a TransitionToRequest event.
 */
namespace Briteza.Bundle.ViewModels.EventArgs
{
    public class TransitionEventArgs : System.EventArgs
    {
        public TransitionEventArgs(string stateName)
        {
            StateName = stateName;
        }

        public string StateName { get; }
    }
}
