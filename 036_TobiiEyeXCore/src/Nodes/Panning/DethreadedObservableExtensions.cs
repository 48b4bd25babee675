/*
 * Routes a source sequence through a new DethreadedObservable created for each subscriber. The
 * source feeds that object, and the object feeds the observer. A single disposable tears all three
 * down.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Tobii.EyeX.Core.Nodes.Panning
{
  public static class DethreadedObservableExtensions
  {
    public static IObservable<TSource> ObserveDethreaded<TSource> (this IObservable<TSource> source)
    {
      return Observable.Create<TSource> (observer => 
      {
        var dethreadedObservable = new DethreadedObservable<TSource> ();
        IDisposable sourceSubscription = source.Subscribe (dethreadedObservable);
        IDisposable dethreadedSubscription = dethreadedObservable.Subscribe (observer);
        return Disposable.Create (() => 
        {
          // The source is detached first, so no more values enter the intermediate object while it
          // is released.
          sourceSubscription.Dispose ();
          dethreadedSubscription.Dispose ();
          dethreadedObservable.Dispose ();
        });
      });
    }
  }
}
