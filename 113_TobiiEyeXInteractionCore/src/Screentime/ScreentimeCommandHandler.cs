/*
 * Keeps a started or stopped state for every screentime feature and passes real state changes on
 * to at most one callback per feature. The constructor marks every feature as stopped. Handle
 * changes the stored action only when a command flips it, and only then calls the callback
 * registered for that feature, passing true for start and false for stop. A repeated command, such
 * as two starts in a row, changes nothing and fires no callback.
 */
using System;
using System.Collections.Concurrent;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    public class ScreentimeCommandHandler : IScreentimeCommandHandler
    {
        /// <summary>
        /// Holds one callback per feature. A feature without a callback still has its state tracked
        /// in _running.
        /// </summary>
        private readonly ConcurrentDictionary<InteractionScreentimeFeature, Action<bool>> _callbacks =
            new ConcurrentDictionary<InteractionScreentimeFeature, Action<bool>>();

        /// <summary>
        /// Holds Start or Stop for each feature. It is seeded for every enum value, so a lookup for
        /// a defined feature finds an entry.
        /// </summary>
        private readonly ConcurrentDictionary<InteractionScreentimeFeature, InteractionScreentimeCommandAction> _running =
            new ConcurrentDictionary<InteractionScreentimeFeature, InteractionScreentimeCommandAction>();

        public ScreentimeCommandHandler()
        {
            foreach (InteractionScreentimeFeature feature in Enum.GetValues(typeof(InteractionScreentimeFeature)))
            {
                _running[feature] = InteractionScreentimeCommandAction.Stop;
            }
        }

        public bool IsReporting(InteractionScreentimeFeature feature)
        {
            // The indexer throws KeyNotFoundException only for a value that is not an enum member,
            // because every member was seeded.
            return _running[feature] == InteractionScreentimeCommandAction.Start;
        }

        public void RegisterFeature(InteractionScreentimeFeature feature, Action<bool> action)
        {
            // TryAdd refuses a second registration of the same feature. That is reported as an
            // exception, and the first callback is kept.
            if (!_callbacks.TryAdd(feature, action))
            {
                throw new Exception($"The feature {feature} have already been registered");
            }
        }

        public void UnregisterFeature(InteractionScreentimeFeature feature)
        {
            this.LogInfo(string.Format("UnregisterFeature {0}", feature));
            if (!_callbacks.Remove(feature))
            {
                throw new Exception($"The feature {feature} have not previously been registered");
            }
        }

        public void Handle(InteractionScreentimeCommand screentimeCommand)
        {
            this.LogInfo($"Handle screen time command: {screentimeCommand.Feature}, {screentimeCommand.CommandAction} ");

            // Only a transition, Stop to Start or Start to Stop, reaches the callback.
            if (UpdateState(screentimeCommand.Feature, screentimeCommand.CommandAction))
            {
                Action<bool> callback;
                // If the feature was never registered, callback stays null: the state still
                // changes but nothing is invoked.
                _callbacks.TryGetValue(screentimeCommand.Feature, out callback);
                callback?.Invoke(screentimeCommand.CommandAction == InteractionScreentimeCommandAction.Start);
            }
        }

        private bool UpdateState(InteractionScreentimeFeature feature, InteractionScreentimeCommandAction action)
        {
            // This is an atomic compare-and-swap. For example, Start is stored only if the current
            // value is Stop. If the value is already Start, TryUpdate returns false and leaves it
            // as it is.
            return _running.TryUpdate(feature, action, Invert(action));
        }

        private static InteractionScreentimeCommandAction Invert(InteractionScreentimeCommandAction action)
        {
            return action == InteractionScreentimeCommandAction.Start
                ? InteractionScreentimeCommandAction.Stop
                : InteractionScreentimeCommandAction.Start;
        }
    }
}
