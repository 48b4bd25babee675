namespace ZalreRia.EyeAssist.Foundation.Configuration
{
    using System;
    using System.Collections.Generic;
    using SharedComponents.Extensions;
    using SharedComponents.Utilities;
    using Tobii.EyeX.Common.FirmwareUpdateContract;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// Where the eye tracker's configuration stands: its configuration status, whether its firmware is
    /// being updated, and whether a configuration tool (or the new-profile view) is open.
    /// </summary>
    public interface IConfigurationState : IDisposable
    {
        event EventHandler Changed;

        /// <summary>
        /// Null while the engine has not told it.
        /// </summary>
        EyeTrackingConfigurationStatus? ConfigurationStatus { get; }

        bool IsFirmwareUpdating { get; }

        /// <summary>
        /// A configuration tool or the new-profile view is open.
        /// </summary>
        bool IsConfigurationActive { get; }

        void LaunchConfigurationTool(ConfigurationTool configurationTool);
    }

    /// <summary>
    /// The configuration state as the engine's states tell it.
    /// </summary>
    public class EyeXConfigurationState : DisposableBase, IConfigurationState
    {
        private static readonly FirmwareUpdateInformation.UpdateState[] UpdatingStates =
        {
            FirmwareUpdateInformation.UpdateState.Pending, FirmwareUpdateInformation.UpdateState.Upgrading,
            FirmwareUpdateInformation.UpdateState.updating, FirmwareUpdateInformation.UpdateState.FirmwareUpdateInProgress
        };

        private readonly Host _host;
        private readonly EngineStateObserver<EyeTrackingConfigurationStatus> _configurationStatusObserver;
        private readonly EngineStateObserver<FirmwareUpdateInformation> _firmwareUpdateObserver;
        private readonly EngineStateObserver<bool> _profileNameViewObserver;
        private readonly ActiveConfigurationToolsStateObserver _activeConfigurationToolsObserver;

        public EyeXConfigurationState(Host host,
                                      EngineStateObserver<EyeTrackingConfigurationStatus> configurationStatusObserver,
                                      EngineStateObserver<FirmwareUpdateInformation> firmwareUpdateObserver,
                                      EngineStateObserver<bool> profileNameViewObserver,
                                      ActiveConfigurationToolsStateObserver activeConfigurationToolsObserver)
        {
            _host = host;
            _configurationStatusObserver = configurationStatusObserver;
            _firmwareUpdateObserver = firmwareUpdateObserver;
            _profileNameViewObserver = profileNameViewObserver;
            _activeConfigurationToolsObserver = activeConfigurationToolsObserver;
            _configurationStatusObserver.Changed += OnChanged;
            _firmwareUpdateObserver.Changed += OnChanged;
            _profileNameViewObserver.Changed += OnChanged;
            _activeConfigurationToolsObserver.Changed += OnChanged;
        }

        public event EventHandler Changed;

        public EyeTrackingConfigurationStatus? ConfigurationStatus
        {
            get
            {
                var value = _configurationStatusObserver.CurrentValue;
                return value != null && value.IsValid ? value.Value : (EyeTrackingConfigurationStatus?)null;
            }
        }

        public bool IsFirmwareUpdating
        {
            get
            {
                var value = _firmwareUpdateObserver.CurrentValue;
                return value != null && value.IsValid && value.Value != null && Array.IndexOf(UpdatingStates, value.Value.State) >= 0;
            }
        }

        public bool IsConfigurationActive
        {
            get
            {
                var tools = _activeConfigurationToolsObserver.CurrentValue;
                var profileNameView = _profileNameViewObserver.CurrentValue;
                return (tools != null && tools.IsValid && tools.Value != null && tools.Value.Count > 0)
                    || (profileNameView != null && profileNameView.IsValid && profileNameView.Value);
            }
        }

        public void LaunchConfigurationTool(ConfigurationTool configurationTool)
        {
            _host.Context.LaunchConfigurationTool(configurationTool, null);
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _configurationStatusObserver.Changed -= OnChanged;
                _firmwareUpdateObserver.Changed -= OnChanged;
                _profileNameViewObserver.Changed -= OnChanged;
                _activeConfigurationToolsObserver.Changed -= OnChanged;
            }
        }

        private void OnChanged<T>(object sender, EngineStateValue<T> e)
        {
            Changed.Raise(this);
        }
    }

    /// <summary>
    /// Whether a configuration tool is open: they are shown topmost, over the EyeAssist programs.
    /// </summary>
    public class EyeXActiveConfigurationState : DisposableBase
    {
        private readonly ActiveConfigurationToolsStateObserver _activeConfigurationToolsObserver;

        public EyeXActiveConfigurationState(ActiveConfigurationToolsStateObserver activeConfigurationToolsObserver)
        {
            _activeConfigurationToolsObserver = activeConfigurationToolsObserver;
        }

        public bool IsTopmostConfigurationActive
        {
            get
            {
                var tools = _activeConfigurationToolsObserver.CurrentValue;
                return tools != null && tools.IsValid && tools.Value != null && tools.Value.Count > 0;
            }
        }
    }
}
