/*
 * Pattern items that accept a button token only when its button and up or down state match, on top
 * of the base item's type and timing checks; the keyboard and mouse subclasses only narrow the
 * accepted token type.
 */
using System;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items
{
    public class ButtonItem : TilItem
    {
        /// <summary>
        /// This short form accepts any ButtonInputToken, with a zero constraint time.
        /// </summary>
        public ButtonItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState) : this(expectedButtons, expectedButtonState, typeof(ButtonInputToken), TimeSpan.Zero)
        {
        }

        public ButtonItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState, Type expectedInputTokenType, TimeSpan minimumIdleTimeBeforeItem) : base(expectedInputTokenType, minimumIdleTimeBeforeItem)
        {
            ExpectedButtons = expectedButtons;
            ExpectedButtonState = expectedButtonState;
        }

        public CompositeVirtualKey ExpectedButtons { get; set; }
        public ButtonState ExpectedButtonState { get; set; }

        /// <summary>
        /// Runs the base type and time checks first and compares button and state only after they
        /// pass; any base failure is returned unchanged.
        /// </summary>
        public override MatchResult MatchWithConstraints(InputToken token)
        {
            var typedToken = token as ButtonInputToken;
            var result = base.MatchWithConstraints(token);
            
            // When the expected token type is not a button token, the cast gives null and the base
            // result stands without the button checks.
            if (result == MatchResult.Accepted && typedToken != null)
            {
                // Example: expected buttons {A, B} with state Down reject B going Up and C going
                // Down, both with InputConstraintNotMet.
                if (!ExpectedButtons.Keys.Contains(typedToken.Button) || typedToken.State != ExpectedButtonState)
                {
                    result = MatchResult.InputConstraintNotMet;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Accepts only KeyboardInputToken instances.
    /// </summary>
    public class KeyboardItem : ButtonItem
    {
        public KeyboardItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState)
            : this(expectedButtons, expectedButtonState, TimeSpan.Zero)
        {
        }

        public KeyboardItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState,
            TimeSpan minimumIdleTimeBeforeItem)
            : base(expectedButtons, expectedButtonState, typeof(KeyboardInputToken), minimumIdleTimeBeforeItem)
        {
        }
    }

    /// <summary>
    /// Accepts only MouseButtonInputToken instances.
    /// </summary>
    public class MouseButtonItem : ButtonItem
    {
        public MouseButtonItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState)
            : this(expectedButtons, expectedButtonState, TimeSpan.Zero)
        {
        }

        public MouseButtonItem(CompositeVirtualKey expectedButtons, ButtonState expectedButtonState,
            TimeSpan minimumIdleTimeBeforeItem)
            : base(expectedButtons, expectedButtonState, typeof(MouseButtonInputToken), minimumIdleTimeBeforeItem)
        {
        }
    }
}
