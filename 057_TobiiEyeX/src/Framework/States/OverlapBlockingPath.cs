/*
 * Acts as a lock key for path ranges. Equals reports whether two requests overlap, and the hash
 * comes from the first path segment, so a non-empty path and its dotted subpaths hash alike.
 */
using System;
using Tobii.EyeX.Common.LockingStructure;

namespace Tobii.EyeX.Framework.States
{
  public class OverlapBlockingPath: ILockingStructureLockObject, IEquatable<OverlapBlockingPath>
  {
    public OverlapBlockingPath(PropertyPath path)
    {
      _path = path;
      _hashCode = _path.Root().Path.GetHashCode();
    }

    public bool Equals(OverlapBlockingPath other)
    {
      if (ReferenceEquals(other, null))
        return false;

      // A positive Key overrides path comparison. Otherwise the test is asymmetric: reads on "a"
      // and "a.b" give "a".Equals("a.b") true but the reverse false, while if either request is a
      // write, both directions are true.
      if (other.Key > 0)
        return Key == other.Key;

      return _path.RepresentsSupersetOf(other._path) ||
             (LockMode == LockingStructureLockMode.Write || other.LockMode == LockingStructureLockMode.Write) &&
             other._path.RepresentsSupersetOf(_path);
    }

    public override bool Equals(object obj)
    {
      if (obj == null) return false;
      var other = obj as OverlapBlockingPath;
      return !ReferenceEquals(other, null) && Equals(other);
    }

    public override int GetHashCode()
    {
      return _hashCode;
    }

    public static bool operator ==(OverlapBlockingPath a, OverlapBlockingPath b)
    {
      return (!ReferenceEquals(a, null) && a.Equals(b));
    }

    public static bool operator !=(OverlapBlockingPath a, OverlapBlockingPath b)
    {
      return !(a == b);
    }

    public static implicit operator OverlapBlockingPath(PropertyPath path)

    {
      return new OverlapBlockingPath(path);
    }

    public static implicit operator OverlapBlockingPath(string path)

    {
      return new OverlapBlockingPath(path);
    }

    public LockingStructureLockMode LockMode { get; set; }
    public long Key { get; set; }

    public override string ToString()
    {
      return "path: " + _path.Path + ", lockmode: " + LockMode.ToString() + ", key: " + Key.ToString();
    }

    private readonly PropertyPath _path;
    private readonly int _hashCode;
  }
}
