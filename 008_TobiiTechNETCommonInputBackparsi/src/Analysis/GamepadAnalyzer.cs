/*
 * Turns each raw gamepad input event into a GamepadInputToken stamped with DateTime.Now and
 * enqueues it in the shared InputHistory.
 */
using System;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.Gamepad;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public class GamepadAnalyzer
        : AnalyzerBase
    {
        private readonly IGamepad _gamepad;

        public GamepadAnalyzer(InputHistory inputHistory, IGamepad gamepad)
            : base(inputHistory)
        {
            _gamepad = gamepad;
            // Subscribing here means tokens flow as soon as the analyzer exists, with no separate
            // start call.
            _gamepad.GamepadRawInput += OnGamepadRawInput;
        }

        private void OnGamepadRawInput(Object sender, EventArgs e)
        {
            var inputToken = new GamepadInputToken(DateTime.Now);
            InputHistory.EnqueueInputToken(inputToken);
        }
        
        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // Unsubscribing stops the gamepad from feeding a disposed analyzer and drops the
            // gamepad's reference to it.
            _gamepad.GamepadRawInput -= OnGamepadRawInput;
        }
    }
}
