/*
 * Containers that cache a value for one path. UpdateValue refreshes the cache from an incoming
 * bag, and the Value setter writes back through IStateSetter, blocking until SetState finishes.
 * The notifying variants raise an event when a refresh changes the value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States.Helpers
{
  // Classes in this file is supposed to be internal, but they need to be public, because they are used in downstream code.

  public class StateValueContainer<T> : IStateValueContainerMetadata, IStateValueContainer<T>
  {
    private readonly IStateSetter _setter;

    protected T _value;

    public StateValueContainer(PropertyPath path, IStateSetter setter)
    {
      Path = path;
      _setter = setter;
    }

    public virtual void UpdateValue(IStateBag stateBag)
    {
      // A null bag resets the cache to default(T), e.g. 0 for int.
      _value = stateBag == null ? default(T) : stateBag.GetValue<T>(Path);
    }

    public T Value
    {
      get
      {
        return _value;
      }
      set
      {
        // An unchanged value causes no write. Otherwise the cache is updated first, and Wait
        // blocks the caller, so a failed write surfaces as an AggregateException.
        if (_value.SafeEquals(value))
        {
          return;
        }
        _value = value;
        var stateBag = StateBag.CreateForValue(Path, _value);
        _setter.SetState(stateBag).Wait();
      }
    }

    public PropertyPath Path { get; private set; }
  }

  [SuppressMessage("ReSharper", "EventNeverSubscribedTo.Global")]
  public class NotifyingStateValueContainer<T> : StateValueContainer<T>, IStateValueChangedNotifier<T>
  {
    public NotifyingStateValueContainer(PropertyPath path, IStateSetter setter)
      : base(path, setter)
    {
    }

    public override void UpdateValue(IStateBag stateBag)
    {
      // A null bag resets the cache without raising the event.
      if (stateBag == null)
      {
        _value = default(T);
        return;
      }

      var newValue = stateBag.GetValue<T>(Path);
      // Equality is checked only when the cache is non-null, so a null cache always raises the
      // event, even if the new value is also null.
      if (_value != null && _value.Equals(newValue))
      {
        return;
      }
      _value = newValue;

      var handler = ObservedStateValueChanged;
      if (handler != null)
      {
        handler(newValue);
      }
    }

    public event Action<T> ObservedStateValueChanged;
  }


  public class NotifyingRawStateValueContainer : IStateValueContainerMetadata, IStateValueContainer<IStateBag>, IStateMessenger
  {
    private readonly IStateSetter _setter;

    private IStateBag _value;

    public NotifyingRawStateValueContainer(PropertyPath path, IStateSetter setter)
    {
      Path = path;
      _setter = setter;
    }

    public virtual void UpdateValue(IStateBag stateBag)
    {
      // Bags are compared with Equals, and the event is raised only when the stored bag changes.
      if (_value != null && _value.Equals(stateBag))
      {
        return;
      }
      _value = stateBag;
      ObservedStateChanged.Raise(this, new StateChangedEventArgs(stateBag));
    }

    public IStateBag Value
    {
      get
      {
        return _value;
      }
      set
      {
        if (_value != null && _value.Equals(value))
        {
          return;
        }
        _value = value;
        // Unlike the typed container, the bag is written as given, with no wrapping.
        _setter.SetState(value).Wait();
      }
    }

    public PropertyPath Path { get; private set; }

    public event EventHandler<StateChangedEventArgs> ObservedStateChanged;
  }

  /// <summary>
  /// Holds a plain value with no path or setter, so setting Value never reaches a state manager.
  /// </summary>
  public class DummyContainer<T> : IStateValueContainer<T>
  {
    public DummyContainer(T value)
    {
      Value = value;
    }

    public T Value { get; set; }
  }
}
