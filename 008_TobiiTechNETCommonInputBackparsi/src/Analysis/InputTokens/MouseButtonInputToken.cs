/*
 * Mouse button token that adds no data of its own, relying on ButtonInputToken for the button, its
 * state and the modifier snapshot.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    [InputToken]
    public class MouseButtonInputToken : ButtonInputToken
    {
        public MouseButtonInputToken(VirtualKey buttonData, ButtonState state, DateTime timeStamp,
            IInputRequests requests)
            : base(buttonData, state, timeStamp, requests)
        {
        }
    }
}
