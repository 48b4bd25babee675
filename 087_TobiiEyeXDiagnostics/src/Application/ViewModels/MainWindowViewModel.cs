/*
 * Root view model of the main window: it keeps the diagnostics service and builds the one
 * world-model child view model, on the same dispatcher, for the view to bind to.
 */
using System.Windows.Threading;
using Tobii.EyeX.Common.Presentation;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly IDiagnosticsServices _diagnosticsServices;

        public MainWindowViewModel(Dispatcher dispatcher, IDiagnosticsServices diagnosticsServices) : base(dispatcher)
        {
            _diagnosticsServices = diagnosticsServices;
            WorldModelViewModel = new WorldModelViewModel(Dispatcher, _diagnosticsServices);
        }

        public WorldModelViewModel WorldModelViewModel { get; private set; }
    }
}
