using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.ClrExtensions;
using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    ///     Registers notification for when any setting is updated. When it is disposed it will also unregister the notification. 
    /// </summary>
    public class SettingsUpdateHandler : DisposableBase
    {
        private readonly Func<IUserSettings, Task> _updateCallback;
        private readonly IUserSettings _settings;
        private readonly AsyncEventHandler<SettingsUpdatedEventArgs> _updateHandler;

        /// <param name="settings">The settings to listen on.</param>
        /// <param name="updateCallback">The callback that will be called when a setting is updated.</param>
        public SettingsUpdateHandler(IUserSettings settings, Func<IUserSettings, Task> updateCallback)
        {
            _settings = settings;
            _updateCallback = updateCallback;
            // The constructor's initial call is not awaited, so its exceptions stay in the
            // unobserved task.
            _updateHandler = async (sender, args) => await OnSettingsUpdated();
            _settings.SettingsUpdated += _updateHandler;
            OnSettingsUpdated();
        }

        /// <summary>
        ///     Callback for when settings have been updated.
        /// </summary>
        private async Task OnSettingsUpdated()
        {
            await _updateCallback(_settings);
        }

        /// <summary>
        ///     Releases subscription to <see cref="ISettingsRoot.SettingsUpdated"/>.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _settings.SettingsUpdated -= _updateHandler;
        }
    }
}
