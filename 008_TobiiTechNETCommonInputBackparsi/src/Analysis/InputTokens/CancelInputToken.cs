/*
 * Payload-free token that signals a cancel; its parameterless constructor stamps it with local
 * time from DateTime.Now.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    [InputToken]
    public class CancelInputToken : InputToken
    {
        public CancelInputToken()
            : base(DateTime.Now)
        {
        }

        public CancelInputToken(DateTime timestamp)
            : base(timestamp)
        {
        }
    }
}
