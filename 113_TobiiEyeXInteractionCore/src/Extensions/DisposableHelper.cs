/*
 * Disposes the object a variable holds and nulls that variable, so a repeated call does nothing.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class DisposableHelper
    {
        public static void DisposeSafe(ref IDisposable disposeMe)
        {
            if (disposeMe == null) return;

            disposeMe.Dispose();
            disposeMe = null;
        }
    }
}
