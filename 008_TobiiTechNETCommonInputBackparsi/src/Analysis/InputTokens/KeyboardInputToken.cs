/*
 * Keyboard button token that adds the hardware scan code and an extended-key flag to the button,
 * state and modifier snapshot taken by ButtonInputToken.
 */
using System;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    [InputToken]
    public class KeyboardInputToken : ButtonInputToken
    {
        public ScanCode ScanCode { get; private set; }

        public bool IsExtendedKey { get; private set; }

        /// <summary>
        /// isExtendedKey is false when a caller omits it.
        /// </summary>
        public KeyboardInputToken(VirtualKey buttonData, ScanCode scanCode, ButtonState state, DateTime timeStamp,
            IInputRequests requests,
            bool isExtendedKey = false)
            : base(buttonData, state, timeStamp, requests)
        {
            ScanCode = scanCode;
            IsExtendedKey = isExtendedKey;
        }
    }
}
