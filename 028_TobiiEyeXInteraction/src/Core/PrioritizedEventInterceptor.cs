/*
 * Pairs an interceptor with its kind so a collection of them can be sorted by kind.
 */
using System;
using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Core
{
    [DebuggerDisplay("InterceptorType: {InterceptorType} Interceptor: {Interceptor}")]
    public struct PrioritizedEventInterceptor : IComparable<PrioritizedEventInterceptor>
    {
        public IInteractionEventInterceptor Interceptor { get; set; }
        public InteractionEventInterceptorType InterceptorType { get; set; }

        public int CompareTo(PrioritizedEventInterceptor other)
        {
            // The subtraction is reversed, so sorting is descending: for this = Consumer (0) and
            // other = EventScanner (1) it returns 1, so EventScanner entries sort ahead of
            // Consumer ones.
            return (int)other.InterceptorType - (int)InterceptorType;
        }
    }
}
