using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    ///     Contains information about a listener callback.
    /// </summary>
    internal class ListenerCallbackInfo
    {
        public ListenerCallbackInfo(Action callback, Dispatcher dispatcher)
        {
            Callback = callback;
            Dispatcher = dispatcher;
        }

        /// <summary>
        ///     Callback that will be invoked when data changes.
        /// </summary>
        public Action Callback { get; }

        /// <summary>
        ///     Dispatcher where the callback will run.
        /// </summary>
        public Dispatcher Dispatcher { get; }
    }

    /// <summary>
    /// Per-setting listener state. OldValue is the last value seen, so callbacks fire only on a
    /// real change.
    /// </summary>
    internal class ListenerCallbackList
    {
        public ListenerCallbackList(string oldValue, SettingInfo settingInfo)
        {
            Callbacks = new List<ListenerCallbackInfo>();
            OldValue = oldValue;
            SettingInfo = settingInfo;
        }

        public IList<ListenerCallbackInfo> Callbacks { get; }

        /// <summary>
        /// Updated only after notification, outside the listeners lock.
        /// </summary>
        public string OldValue { get; set; }

        public SettingInfo SettingInfo { get; }
    }
}
