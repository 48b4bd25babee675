/*
 * Internal contract that tells whether any subscribers exist and holds a settable action for
 * changes to that state.
 */
using System;

namespace Tobii.Interaction
{
    internal interface ISubscriberAwareObservable
    {
        Action HasSubscribersChanged { get; set; }
        bool HasSubscribers { get; }
    }
}
