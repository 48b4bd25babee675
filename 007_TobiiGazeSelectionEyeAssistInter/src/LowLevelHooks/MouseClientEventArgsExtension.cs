/*
 * Converts an Eye Assist mouse event into LowLevelMouseEventArgs, carrying over the injection
 * flag, the button and the point.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction.LowLevelHooks
{
    using System;
    using System.Linq;
    using ZalreRia.EyeAssist.Client.Settings;
    using ZalreRia.SharedComponents.Utilities;

    public static class MouseClientEventArgsExtension
    {
        public static LowLevelMouseEventArgs ConvertToLowLevelArgs(this MouseClientEventArgs args)
        {
            MouseMessage mouseMessage = default(MouseMessage);
            // The message is matched by enum name; an event type with no same-named MouseMessage
            // member becomes default(MouseMessage).
            if (Enum.GetNames(typeof(MouseMessage)).Contains(args.EventType.ToString()))
            {
                mouseMessage = (MouseMessage)Enum.Parse(typeof(MouseMessage), args.EventType.ToString());
            }
            return new LowLevelMouseEventArgs(args.IsInjected, args.Button, mouseMessage, args.Point);
        }
    }
}
