/*
 * Token for joystick input that carries only the timestamp it is given.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    public class JoystickInputToken : InputToken
    {
        public JoystickInputToken(DateTime timestamp) : base(timestamp)
        {
        }
    }
}
