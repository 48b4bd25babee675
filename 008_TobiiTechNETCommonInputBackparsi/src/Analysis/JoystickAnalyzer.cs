/*
 * Turns each raw joystick input event into a JoystickInputToken stamped with DateTime.Now and
 * enqueues it in the shared InputHistory.
 */
using System;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.Joystick;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public class JoystickAnalyzer
        : AnalyzerBase
    {
        private readonly IJoystick _joystick;

        public JoystickAnalyzer(InputHistory inputHistory, IJoystick joystick)
            : base(inputHistory)
        {
            _joystick = joystick;
            // Subscribing here means tokens flow as soon as the analyzer exists, with no separate
            // start call.
            _joystick.JoystickRawInput += OnJoystickRawInput;
        }

        private void OnJoystickRawInput(Object sender, EventArgs e)
        {
            var inputToken = new JoystickInputToken(DateTime.Now);
            InputHistory.EnqueueInputToken(inputToken);
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // Unsubscribing stops the joystick from feeding a disposed analyzer and drops the
            // joystick's reference to it.
            _joystick.JoystickRawInput -= OnJoystickRawInput;
        }
    }
}
