/*
 * Bindable view model with no members beyond its notification base.
 */
using Tobii.Configuration.Common.Utils;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class DisplaySetupLineHandleViewModel : PropertyChangedBase
    {
    }
}
