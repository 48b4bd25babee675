/*
 * Start step that relies wholly on base defaults: Proceed raises a forward request.
 */
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels
{
    public class StartViewModel : StateViewModelBase
    {
        public StartViewModel()
        {
        }
    }
}
