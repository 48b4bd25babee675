using System;
using System.Collections;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class SettingsUpdatedEventArgs : EventArgs
    {
        /// <param name="changedSettings">A dictionary of all changed settings and their value, keyed on their key.</param>
        public SettingsUpdatedEventArgs(IDictionary<string, string> changedSettings)
        {
            ChangedSettings = changedSettings;
        }

        /// <summary>
        ///     Gets an <see cref="IDictionary{TKey,TValue}" /> with all the changed settings and their corresponding key.
        /// </summary>
        public IDictionary<string, string> ChangedSettings { get; }
    }
}
