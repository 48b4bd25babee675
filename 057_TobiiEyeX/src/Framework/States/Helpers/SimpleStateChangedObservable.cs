using System.Reactive.Subjects;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// The construction of <see cref="SimpleStateChangedObservable{T}"/>: each observed value is passed on to
    /// the subscribers.
    /// </summary>
    public partial class SimpleStateChangedObservable<T>
    {
        public SimpleStateChangedObservable(IStateMessenger stateMessenger, PropertyPath pathToObserve)
            : base(stateMessenger, pathToObserve, null)
        {
            _stateObservable = new Subject<T>();
            Action = value => _stateObservable.OnNext(value);
        }
    }
}
