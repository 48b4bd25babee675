/*
 * Token for gamepad input that carries only the timestamp it is given.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    public class GamepadInputToken : InputToken
    {
        public GamepadInputToken(DateTime timestamp) : base(timestamp)
        {
        }
    }
}
