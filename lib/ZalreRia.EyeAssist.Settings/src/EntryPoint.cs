namespace ZalreRia.EyeAssist.Settings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using Client.Settings;
    using Common.EyeTracker;
    using Common.StreamEngine;
    using Foundation.Configuration;
    using Menus;
    using Models;
    using SharedComponents.DisplayAreaHandling;
    using SharedComponents.Localization;
    using SharedComponents.Utilities;
    using Tobii.Interaction;
    using ViewModels.Controls;
    using ViewModels.EyeTracking;
    using ViewModels.Interaction;
    using Views;

    /// <summary>
    /// The settings menu of an EyeAssist program: its window and the pages common to all programs
    /// (calibration and feedback); the program adds its own pages to <see cref="Menu"/>.
    /// </summary>
    public class EntryPoint : DisposableBase
    {
        private readonly IEyeTrackedScreenProvider _eyeTrackedScreenProvider;
        private MenuItemLogoViewModel _logo;

        public EntryPoint(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            _eyeTrackedScreenProvider = eyeTrackedScreenProvider;
        }

        public Menu Menu { get; private set; }

        public IMenuController MenuController
        {
            get { return Menu; }
        }

        public Window SettingsWindow { get; private set; }

        /// <summary>
        /// Makes the menu (shown at the start page by default) and its window; the tile follows the page.
        /// </summary>
        public void InitializeMenu(MenuItemLogoViewModel logo)
        {
            _logo = logo;
            Menu = new Menu { DefaultStartingMenuItemName = SettingsMenuItemName.Start };
            Menu.Transitioned += (sender, args) => _logo.UpdateCurrentTileProperties(args.Target);
            SettingsWindow = new SettingsWindow(_eyeTrackedScreenProvider, logo) { DataContext = Menu };
        }

        public void InitializeSettingsPages(ILocalizedResources localizedResources, SettingsProvider settingsProvider, Host host, IEyeTracker eyeTracker,
                                            ConnectedEyeTrackerFactory connectedEyeTrackerFactory, IConfigurationState configurationState,
                                            EngineStateObserver<IList> profilesObserver, EngineStateObserver<string> activeProfileObserver)
        {
            var eyeTrackingNames = new Dictionary<string, string>
            {
                { SettingsMenuItemName.EyeTrackingCalibration, "Settings.EyeTracking.Calibration" },
                { SettingsMenuItemName.EyeTrackingAdvanced, "Settings.EyeTracking.Advanced" },
            };
            var interactionNames = new Dictionary<string, string>
            {
                { SettingsMenuItemName.InteractionActivation, "Settings.Interaction.Activation" },
                { SettingsMenuItemName.InteractionFeedback, "Settings.Interaction.Feedback" },
            };

            Menu.AddMenuItem(
                new CalibrationViewModel(SettingsMenuItemName.EyeTrackingCalibration, Menu, eyeTrackingNames, settingsProvider, localizedResources, eyeTracker, connectedEyeTrackerFactory, configurationState, profilesObserver, activeProfileObserver),
                new Lazy<FrameworkElement>(() => new CalibrationView()));
            Menu.AddMenuItem(
                new FeedbackViewModel(SettingsMenuItemName.InteractionFeedback, Menu, interactionNames, settingsProvider, localizedResources),
                new Lazy<FrameworkElement>(() => new FeedbackView()));
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                if (Menu != null)
                {
                    Menu.Dispose();
                }

                if (SettingsWindow != null)
                {
                    SettingsWindow.Close();
                }
            }
        }
    }
}
