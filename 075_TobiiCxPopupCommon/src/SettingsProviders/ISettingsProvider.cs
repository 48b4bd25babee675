namespace Tobii.Cx.Popup.Common.SettingsProviders
{
    /// <summary>
    /// The settings a product system's update notifier is started with.
    /// </summary>
    public interface ISettingsProvider
    {
        bool AutomaticUpdatesEnabled { get; }
    }
}
