// Stands in for the host app's settings provider (the host is not in the tree): the user's activation method.
using Briteza.Phoenix.Settings.Models;

namespace Briteza.Phoenix.Settings
{
    public interface ISettingsProvider
    {
        ActivationMethod ActivationMethod { get; }
    }

    public class SettingsProvider : ISettingsProvider
    {
        public ActivationMethod ActivationMethod { get; set; } = ActivationMethod.Dwell;
    }
}
