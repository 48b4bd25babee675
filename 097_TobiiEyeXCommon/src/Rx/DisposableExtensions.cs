using System;
using System.Reactive.Disposables;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// IDisposable extensions.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Extension method to add the added disposable to another composite disposable. 
        /// This is typically used to add new disposables created when subscribing 
        /// to observables to a CompositeDisposable belonging to an IDisposable client.
        /// </summary>
        /// <param name="disposable">The disposable to add to the composite.</param>
        /// <param name="compositeDisposable">The composite disposable to add to.</param>
        public static void AddToDisposable(this IDisposable disposable, CompositeDisposable compositeDisposable)
        {
            // If the composite has already been disposed, CompositeDisposable disposes the added
            // item immediately instead of keeping it.
            compositeDisposable.Add(disposable);
        }
    }
}
