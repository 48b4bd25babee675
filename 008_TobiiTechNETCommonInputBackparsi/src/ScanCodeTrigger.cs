/*
 * Key trigger that matches keyboard tokens by scan code; the base class still checks state, repeat
 * count, hold times and modifiers.
 */
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class ScanCodeTrigger : KeyInputTriggerBase
    {
        public ScanCode ScanCode { get; private set; }

        public ScanCodeTrigger(ScanCode scanCode, ButtonState triggerState) : base(triggerState)
        {
            ScanCode = scanCode;
        }

        protected override bool CheckKey(ButtonInputToken inputToken)
        {
            // Only keyboard tokens can match, so mouse and other button tokens are always
            // rejected.
            if (inputToken is KeyboardInputToken buttonInputToken)
            {
                return ScanCode == buttonInputToken.ScanCode;
            }

            return false;
        }     
    }
}
