/*
 * Covariant factory that creates a T for a URI, so a factory of a derived type works wherever one
 * of a base type is expected.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;

    public interface ITrackerFactory<out T>
    {
        T Create(Uri uri);
    }
}
