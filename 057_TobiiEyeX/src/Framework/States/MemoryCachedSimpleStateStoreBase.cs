/*
 * Keeps state bags in memory under registered root paths, with an optional parallel store of
 * default values. AddPath must run first: GetState returns null and StateChanged drops updates for
 * any path that no registered key covers. Reads take a read lock on the requested path and return
 * a deep copy, while StateChanged takes a write lock on the matched key. Updates whose last
 * segment is "default" or "reset" go to DefaultStateChanged or ResetForPath, and the subclass is
 * told of changes through OnStoreChanged and OnDefaultStoreChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.LockingStructure;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States
{
  public abstract class MemoryCachedSimpleStateStoreBase : DisposableBase, ISimpleStateStore
  {
    /// <summary>
    /// Holds one bag per registered path. Lookups take the first key that covers the requested
    /// path, so with nested keys such as "a" and "a.b", which key matches depends on the
    /// dictionary's enumeration order.
    /// </summary>
    protected readonly ConcurrentDictionary<PropertyPath, IStateBag> Store;
    /// <summary>
    /// Stays null when hasDefaults is false. GetState, StateChanged and ResetForPath check the flag
    /// before they touch it.
    /// </summary>
    protected readonly ConcurrentDictionary<PropertyPath, IStateBag> DefaultStore;
    protected readonly LockingStructure<OverlapBlockingPath> PathLocks = new LockingStructure<OverlapBlockingPath>();
    private readonly IStateResetter _resetTarget;
    private readonly bool _hasDefaults;

    protected MemoryCachedSimpleStateStoreBase(IStateResetter resetTarget, bool hasDefaults)
    {
      Store = new ConcurrentDictionary<PropertyPath, IStateBag>();
      _resetTarget = resetTarget;
      _hasDefaults = hasDefaults;

      if (_hasDefaults)
        DefaultStore = new ConcurrentDictionary<PropertyPath, IStateBag>();
    }

    /// <summary>
    /// Because TryAdd is used, adding the same path again keeps its current state. The same key
    /// goes into both dictionaries, and the default-handling code relies on that when it indexes
    /// Store with a key taken from DefaultStore.
    /// </summary>
    public void AddPath(PropertyPath pathToStore)
    {
      Store.TryAdd(pathToStore, StateBag.CreateEmpty(pathToStore));
      if (_hasDefaults)
        DefaultStore.TryAdd(pathToStore, StateBag.CreateEmpty(pathToStore));
    }

    /// <summary>
    /// ToList returns a snapshot, so callers can enumerate it while other threads add paths.
    /// </summary>
    public IEnumerable<PropertyPath> ProvidesPaths => Store.Keys.ToList();

    public IEnumerable<PropertyPath> ObservesPaths => Store.Keys.ToList();
    public bool IsStore => true;

    /// <summary>
    /// For example, with "gaze" registered, a request for "gaze.point" reads the "point" node from
    /// the "gaze" bag. The result is null if no key covers the path or the node is missing.
    /// </summary>
    public Task<IStateBag> GetState(PropertyPath pathToState)
    {
      IStateBag foundStateBag = null;

      if (pathToState.Leaf().Path.Equals("default"))
      {
        if (!_hasDefaults)
          return Task.FromResult((IStateBag) null);

        return GetDefaultState(pathToState);
      }

      var storePath = Store.Keys.FirstOrDefault(key => key.RepresentsSupersetOf(pathToState));
      if (storePath != null)
      {
        using (PathLocks.AquireReadLock(pathToState))
        {
          var cachedState = Store[storePath].GetNode(pathToState);
          // The cached bag is copied so that callers never hold a reference into the store.
          foundStateBag = cachedState != null ? cachedState.Copy() : null;
        }
      }

      return Task.FromResult(foundStateBag);
    }

    /// <summary>
    /// The default is kept at the parent path. For "gaze.mode.default", this reads the value stored
    /// at "gaze.mode" and wraps it in a new bag whose single property is "default".
    /// </summary>
    public Task<IStateBag> GetDefaultState(PropertyPath pathToState)
    {
      IStateBag foundStateBag = null;
      var storePath = DefaultStore.Keys.FirstOrDefault(key => key.RepresentsSupersetOf(pathToState));
      if (storePath != null)
      {
        using (PathLocks.AquireReadLock(pathToState))
        {
          var cachedState = DefaultStore[storePath].GetValue<object>(pathToState.DropLeaf());
          foundStateBag = StateBag.CreateForValue(pathToState, cachedState);
        }
      }

      return Task.FromResult(foundStateBag);
    }


    public void StateChanged(IStateBag stateBag)
    {
      var reset = false;
      var isDefaultState = false;

      var path = stateBag.RepresentsNode;
      var leaf = path.Leaf().Path;
      // Both checks use the original leaf, so at most one of them applies. In either case the path
      // is cut back to its parent before the covering key is looked up.
      if (leaf.Equals("default"))
      {
        if (!_hasDefaults)
          return;

        path = path.DropLeaf();
        isDefaultState = true;
      }

      if (leaf.Equals("reset"))
      {
        path = path.DropLeaf();
        reset = true;
      }

      var storePath = Store.Keys.FirstOrDefault(key => key.RepresentsSupersetOf(path));
      if (storePath == null)
        return;

      // The lock is on the whole registered key, so a read of any path under that key waits while
      // the update runs.
      using (PathLocks.AquireWriteLock(storePath))
      {
        if (reset)
        {
          // The change is forwarded to non-store observers only if a default existed to restore
          // and a reset target was supplied.
          if (!ResetForPath(path) || _resetTarget == null)
            return;

          _resetTarget.ForwardStateToNonStoreObservers(path);
          return;
        }

        if (isDefaultState)
        {
          if (!DefaultStateChanged(stateBag) || _resetTarget == null)
            return;

          _resetTarget.ForwardStateToNonStoreObservers(path);
          return;
        }

        if (storePath.RepresentsSupersetOf(stateBag.RepresentsNode))
        {
          // An update at the key itself replaces the whole bag. A deeper update, such as
          // "gaze.point" under key "gaze", is rebuilt as a bag rooted at its leaf "point" and
          // spliced in at that node.
          if (storePath.Path.Equals(stateBag.RepresentsNode.Path))
          {
            Store[storePath] = stateBag.Copy();
          }
          else
          {
            var relativeToStatePath = new StateBag(stateBag.RepresentsNode.Leaf(), stateBag.Data);
            Store[storePath].SetNodeAtPath(stateBag.RepresentsNode, relativeToStatePath);
          }
        }
        else
        {
          Store[storePath] = new StateBag(storePath, stateBag.GetNode(storePath).Data.CreateDeepCopy());
        }
      }

      // Only plain updates notify here, because the reset and default branches return early after
      // their helpers have already called OnStoreChanged.
      OnStoreChanged();
    }

    private bool DefaultStateChanged(IStateBag stateBag)
    {
      var statePath = stateBag.RepresentsNode.DropLeaf();
      // Among the covering keys, the longest one is chosen. With keys "a" and "a.b", a statePath
      // of "a.b.c" picks "a.b".
      var storePath = DefaultStore.Keys.Where(key => key.RepresentsSupersetOf(statePath)).OrderBy(key => key.Length())
        .Last();
      if (storePath == null)
        return false;

      stateBag.Data.TryGetProperty("default", out var receivedDefault);

      // The received value is stored under the parent's leaf name. For "a.b.default" it becomes
      // {"b": value} at "a.b".
      var defaultStateBag = new PropertyBagBuilder();
      defaultStateBag.Add(statePath.Leaf().Path, receivedDefault.Value);

      var defaultBag = defaultStateBag.Build();
      DefaultStore[storePath].SetNodeAtPath(statePath,
        new StateBag(statePath.Leaf().Path, defaultBag.CreateDeepCopy()));

      OnDefaultStoreChanged();

      var cachedState = Store[storePath].GetNode(statePath);
      // If a live node already exists, it is merged with the new default. Otherwise the default
      // becomes the live value.
      if (cachedState != null)
      {
        var newStateValue = cachedState.Data.UniqueIntersection(defaultBag).Union(defaultBag);

        Store[storePath].SetNodeAtPath(statePath,
          new StateBag(statePath.Leaf().Path, newStateValue.CreateDeepCopy()));
      }
      else
      {
        Store[storePath].SetNodeAtPath(statePath,
          new StateBag(statePath.Leaf().Path, defaultBag.CreateDeepCopy()));
      }

      OnStoreChanged();
      return true;
    }

    /// <summary>
    /// Copies the default node over the live node at the same path. It returns false when there are
    /// no defaults, no covering key or no default node, and the caller then skips forwarding.
    /// </summary>
    protected bool ResetForPath(PropertyPath path)
    {
      if (!_hasDefaults)
        return false;

      // The string.Empty fallback becomes PropertyPath.Empty through the implicit conversion, and
      // a length of 0 means that no key matched.
      var defaultsPath = DefaultStore.Keys.FirstOrFallback(key => key.RepresentsSupersetOf(path), string.Empty);
      if (defaultsPath.Length() < 1)
        return false;

      var defaultNode = DefaultStore[defaultsPath].GetNode(path);
      if (defaultNode == null)
        return false;

      var defaultState = new StateBag(path.Leaf(), defaultNode.Data.CreateDeepCopy());
      Store[defaultsPath].SetNodeAtPath(path, defaultState);

      OnStoreChanged();
      return true;
    }

    /// <summary>
    /// The callers in this class discard the returned task.
    /// </summary>
    protected abstract Task OnStoreChanged();
    protected abstract Task OnDefaultStoreChanged();

    public override string ToString()
    {
      return GetType().Name + " representing " + RepresentingPaths();
    }

    protected string RepresentingPaths()
    {
      // Aggregate without a seed throws on an empty sequence, so the no-paths case returns early.
      if (!ProvidesPaths.Any())
        return "";

      return ProvidesPaths.Select(path => path.Path)
        .Aggregate((aggregatePath, propertyPath) => { return aggregatePath + ", " + propertyPath; });
    }
  }
}
