/*
 * Pairs a value with a time in milliseconds. Without an explicit time, it uses the current UTC
 * clock converted from ticks to milliseconds.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class TimeContainer<T>
    {

        public T Object { get; set; }
        public long Time { get; set; }

        public TimeContainer(T t) 
            : this(t, DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond)
        {
        }

        public TimeContainer(T t, long d)
        {
            this.Object = t;
            this.Time = d;
        }
    }




}
