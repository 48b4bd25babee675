using System.Windows;
using System.Windows.Controls;

namespace Tobii.EyeX.Troubleshoot.Views
{
    ///<inheritdoc cref="UserControl" />
    ///<inheritdoc cref="IComponentConnector" />
    public partial class ScanAndFixView
    {
    }
}
