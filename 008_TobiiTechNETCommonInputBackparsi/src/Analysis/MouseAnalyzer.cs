/*
 * Turns non-injected mouse button events from IMouse into MouseButtonInputToken entries in the
 * shared InputHistory and counts quick repeats of the same button. The handlers subscribe in the
 * constructor and unsubscribe on disposal. Repeat counting looks only at the newest token in the
 * history, so if that token is not a mouse button token for the same button, the count starts
 * again at 1.
 */
using System;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public class MouseAnalyzer : AnalyzerBase
    {
        private readonly IMouse _mouse;
        private readonly IInputRequests _requests;
        private readonly int _repeatKeyTimeout;

        /// <summary>
        /// repeatKeyTimeout is in milliseconds, 350 by default, and is the largest gap between a
        /// press and the previous token of that button that still raises the repeat count.
        /// </summary>
        public MouseAnalyzer(InputHistory inputHistory, IMouse mouse, IInputRequests requests, int repeatKeyTimeout = 350)
            : base(inputHistory)
        {
            _mouse = mouse;
            _requests = requests;
            _repeatKeyTimeout = repeatKeyTimeout;
            _mouse.MouseDown += OnMouseDown;
            _mouse.MouseUp += OnMouseUp;
        }

        private void OnMouseUp(object sender, EventArguments.MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (mouseButtonEventArgs.Data.IsInjected)
            {
                return;
            }

            var button = mouseButtonEventArgs.Data.Button.ToVirtualKey();
            var inputToken = new InputTokens.MouseButtonInputToken(button, ButtonState.Up, DateTime.UtcNow,
                _requests);
            var lastToken = InputHistory.NewestInputToken as InputTokens.MouseButtonInputToken;

            // Check for repeats
            if (lastToken != null && lastToken.Button == button)
            {
                // A release copies the count of the preceding token for the same button with no
                // time check. A press with repeat 2 followed by its release gives the release
                // repeat 2 as well.
                inputToken.Repeat = lastToken.Repeat;
            }

            InputHistory.EnqueueInputToken(inputToken);
        }

        private void OnMouseDown(object sender, EventArguments.MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (mouseButtonEventArgs.Data.IsInjected)
            {
                return;
            }

            var button = mouseButtonEventArgs.Data.Button.ToVirtualKey();
            var inputToken = new InputTokens.MouseButtonInputToken(button, ButtonState.Down, DateTime.UtcNow,
                _requests);
            var lastToken = InputHistory.NewestInputToken as InputTokens.MouseButtonInputToken;

            // Check for repeats
            if (lastToken != null && lastToken.Button == button)
            {
                // For a press at 0 ms, then its release, then a press at 200 ms, the newest token
                // is the same button's release, 200 < 350, so the new press gets repeat 2; a 400
                // ms gap would leave it at 1.
                if ((inputToken.Timestamp - lastToken.Timestamp).TotalMilliseconds < _repeatKeyTimeout)
                {
                    inputToken.Repeat = lastToken.Repeat + 1;
                }
            }

            InputHistory.EnqueueInputToken(inputToken);
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // Unsubscribing keeps the mouse source from calling into this analyzer after disposal.
            _mouse.MouseDown -= OnMouseDown;
            _mouse.MouseUp -= OnMouseUp;
        }
    }
}
