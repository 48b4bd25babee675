/*
 * Payload-free token that signals a reset; its parameterless constructor stamps it with
 * DateTime.UtcNow, whereas CancelInputToken uses local time.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    [InputToken]
    public class ResetInputToken : InputToken
    {
        public ResetInputToken()
            : base(DateTime.UtcNow)
        {
        }

        public ResetInputToken(DateTime timestamp)
            : base(timestamp)
        {
        }
    }
}
