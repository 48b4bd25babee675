/*
 * Holds two helpers for low-level keyboard args: one converts an Eye Assist keyboard event into
 * LowLevelKeyboardEventArgs, and the other looks up a dictionary value by matching args field by
 * field.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction.LowLevelHooks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZalreRia.EyeAssist.Client.Settings;
    using ZalreRia.SharedComponents.Utilities;

    public static class KeyboardClientEventArgsExtension
    {
        public static LowLevelKeyboardEventArgs ConvertToLowLevelArgs(this KeyboardClientEventArgs args)
        {
            KeyMessage keyMessage = default(KeyMessage);
            // The event type is mapped by enum name; when KeyMessage has no member with the same
            // name, keyMessage stays default(KeyMessage).
            if (Enum.GetNames(typeof(KeyMessage)).Contains(args.EventType.ToString()))
            {
                keyMessage = (KeyMessage)Enum.Parse(typeof(KeyMessage), args.EventType.ToString());
            }
            return new LowLevelKeyboardEventArgs(args.Key, keyMessage, args.Injected);
        }
    }

    public static class LowLevelKeyboardEventArgsListExtension
    {
        public static TValue GetValueByKey<TValue>(this Dictionary<LowLevelKeyboardEventArgs, TValue> dictionary, LowLevelKeyboardEventArgs args)
        {
            // Entries match on Key, KeyMessage and Injected rather than on the dictionary's own
            // key equality, so a separate args instance with equal fields still finds the value;
            // the search scans entries one by one.
            KeyValuePair<LowLevelKeyboardEventArgs, TValue> keyValuePair =
                dictionary.FirstOrDefault(
                    keyValue =>
                    keyValue.Key.Key == args.Key && keyValue.Key.KeyMessage == args.KeyMessage && keyValue.Key.Injected == args.Injected);

            // With no match FirstOrDefault yields the default pair, so the method returns
            // default(TValue), such as null or 0.
            if (!keyValuePair.Equals(default(KeyValuePair<LowLevelKeyboardEventArgs, TValue>)))
            {
                return keyValuePair.Value;
            }
            return default(TValue);
        }
    }
}
