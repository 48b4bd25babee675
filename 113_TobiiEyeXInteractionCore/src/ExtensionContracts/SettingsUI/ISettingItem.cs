using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Settings.UI.ViewModels.SettingsItem
{
    /// <summary>
    /// One item of the settings UI: shown while IsVisible, editable while IsEnabled.
    /// </summary>
    public interface ISettingItem
    {
        string Title { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }
    }

    /// <summary>
    /// A settings item with a description that holds child items (shown under it).
    /// </summary>
    public interface ISettingItemParentDetailed : ISettingItem
    {
        string Description { get; }

        IList<ISettingItem> Children { get; }
    }

    /// <summary>
    /// Creates settings items bound to a value through a getter and a setter; the visibility and
    /// enabled functions are read whenever the UI refreshes.
    /// </summary>
    public interface ISettingItemFactory
    {
        ISettingItemParentDetailed CreateToggleSettingViewModel(string title, string description, Func<bool> getValue,
            Action<bool> setValue, Func<bool> isVisible, Func<bool> isEnabled);

        ISettingItem CreateCheckboxSettingViewModel(string title, Func<bool> getValue, Action<bool?> setValue,
            Func<bool> isVisible, Func<bool> isEnabled);
    }
}
