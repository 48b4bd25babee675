/*
 * Pairs an event interceptor with its type and orders pairs by descending numeric type value, so a
 * sort puts the highest type first.
 */
namespace Tobii.EyeX.Interaction.Core
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("InterceptorType: {InterceptorType} Interceptor: {Interceptor}")]
    public struct PrioritizedEventInterceptor : IComparable<PrioritizedEventInterceptor>
    {
        public IInteractionEventInterceptor Interceptor { get; set; }

        public InteractionEventInterceptorType InterceptorType { get; set; }

        /// <summary>
        /// Example: this type 1, other type 3 gives 3 - 1 = 2, a positive result, so 1 sorts after
        /// 3.
        /// </summary>
        public int CompareTo(PrioritizedEventInterceptor other)
        {
            // Special for descending list.
            return (int)other.InterceptorType - (int)InterceptorType;
        }
    }
}
