/*
 * Represents dot-separated state paths as plain strings and compares them by exact text. The
 * extension methods add segment-aware containment tests, such as "a.b" covering "a.b.c" but not
 * "a.bc". They also split, trim and extend paths, and encode a parameter as a braced first segment
 * whose dots are escaped so that it stays a single segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States
{
  [DebuggerDisplay("{Path}")]
  public class PropertyPath
  {
    /// <summary>
    /// The empty path stands for the whole tree: RepresentsSupersetOf treats it as covering every
    /// path, and DropLeaf and DropRoot return it for single-segment paths.
    /// </summary>
    public static PropertyPath Empty = new PropertyPath("");

    public PropertyPath(string path)
    {
      Path = path;
    }

    public PropertyPath(params string[] pathParts) : this((IEnumerable<string>) pathParts)
    {
    }

    public PropertyPath(IEnumerable<string> pathParts) : this(string.Join(".", pathParts))
    {
    }

    public string Path { get; private set; }

    public bool Equals(PropertyPath other)
    {
      return Path.Equals(other.Path);
    }

    /// <summary>
    /// Removes the first segment, so "a.b.c" becomes "b.c". A path with no dot gives Empty.
    /// </summary>
    public PropertyPath PopFront()
    {
      var separatorIndex = Path.IndexOf(".");
      if (separatorIndex < 0)
        return Empty;

      return new PropertyPath(Path.Substring(separatorIndex + 1));
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      var other = obj as PropertyPath;
      return other != null && Equals(other);
    }

    /// <summary>
    /// Hashing the string is consistent with equality by text, which lets paths serve as dictionary
    /// keys.
    /// </summary>
    public override int GetHashCode()
    {
      return Path.GetHashCode();
    }

    public static implicit operator PropertyPath(string path)
    {
      return new PropertyPath(path);
    }

    public static PropertyPath Parse(string path)
    {
      return new PropertyPath(path);
    }
  }

  public static class PropertyPathExtensions
  {
    private const string ParameterRootStartSign = "{";
    private const string ParameterRootEndSign = "}";
    private const string EscapePathSeparatorSign = "__";

    public static bool RepresentsSupersetOf(this PropertyPath superset, PropertyPath subset)
    {
      // The character after the prefix must be a dot. "a.b" therefore covers "a.b" and "a.b.c",
      // but "a.bc" fails because index 3 holds 'c'.
      return superset.Path == "" ||
             subset.Path.StartsWith(superset.Path) && (subset.Path.Length == superset.Path.Length ||
                                                       subset.Path[superset.Path.Length] == '.');
    }

    public static bool RepresentsSubsetOf(this PropertyPath subset, PropertyPath superset)
    {
      return superset.RepresentsSupersetOf(subset);
    }

    public static bool RepresentsStrictSubsetOf(this PropertyPath subset, PropertyPath superset)
    {
      // Excludes the path itself. "a" strictly contains "a.b" but not "a".
      return subset.RepresentsSubsetOf(superset) && superset.Length() < subset.Length();
    }

    public static bool Overlaps(this PropertyPath path, PropertyPath other)
    {
      return path.RepresentsSupersetOf(other) || path.RepresentsSubsetOf(other);
    }

    /// <summary>
    /// Returns the deeper of two nested paths, or null when neither contains the other.
    /// </summary>
    public static PropertyPath SmallestOverlap(this PropertyPath path, PropertyPath other)
    {
      if (path.RepresentsSubsetOf(other))
        return path;

      if (other.RepresentsSubsetOf(path))
        return other;

      return null;
    }

    public static int Length(this PropertyPath path)
    {
      // Empty segments are not counted, so "" has length 0 and "a..b" has length 2.
      return path.Path.Split('.').Count(val => !val.IsNullOrEmpty());
    }

    public static PropertyPath Root(this PropertyPath path)
    {
      // Splitting with a count of 2 stops after the first dot. "a.b.c" gives "a", and a path
      // without a dot is returned whole.
      return new PropertyPath(path.Path.Split(new[] { '.' }, 2).First());
    }

    public static PropertyPath Leaf(this PropertyPath path)
    {
      return new PropertyPath(path.Path.Split('.').Last());
    }

    public static PropertyPath DropLeaf(this PropertyPath path)
    {
      if (path.Length() <= 1)
        return PropertyPath.Empty;

      var splitIndex = path.Path.LastIndexOf('.');
      // Once the length check has passed, the path contains a dot, so LastIndexOf finds one to cut
      // at.
      return new PropertyPath(path.Path.Substring(0, splitIndex));
    }

    public static PropertyPath DropRoot(this PropertyPath path)
    {
      if (path.Length() <= 1)
        return PropertyPath.Empty;

      var splitIndex = path.Path.IndexOf('.');
      return new PropertyPath(path.Path.Substring(splitIndex + 1));
    }

    public static PropertyPath AddLeaf(this PropertyPath path, string leaf)
    {
      // An empty path gets no leading dot, so adding "x" to Empty gives "x".
      if (path.Path.Length <= 0)
        return new PropertyPath(leaf);

      return new PropertyPath(path.Path + "." + leaf);
    }

    public static PropertyPath AddRoot(this PropertyPath path, string root)
    {
      return new PropertyPath(root + "." + path.Path);
    }

    public static bool IsEmpty(this PropertyPath path)
    {
      return path.Equals(PropertyPath.Empty);
    }

    public static PropertyPath ToPropertyPath(this string path)
    {
      return new PropertyPath(path);
    }

    public static PropertyPath Path(this string path)
    {
      return new PropertyPath(path);
    }

    /// <summary>
    /// The parameter root is used by path that are dependent on parameters, that is, paths that may have multiple instances with different values of the parameter.
    /// </summary>
    public static PropertyPath AddParameterRoot(this PropertyPath path, string root)
    {
      if (HasParameterRoot(path))
        throw new ArgumentException("Cannot add parameter root to a path that already has an argument root");

      // For root "x.y" and path "a", the result is "{x__y}.a", so the parameter stays one segment
      // for Root and Length.
      return new PropertyPath(EncodePathElement(ParameterRootStartSign + root + ParameterRootEndSign) + "." + path.Path);
    }

    public static string GetParameterRoot(this PropertyPath path)
    {
      var parameterElement = path.Root();
      if (parameterElement == null)
        return null;

      if (!parameterElement.Path.StartsWith(ParameterRootStartSign))
        return null;

      // Trims the braces and turns "__" back into dots, so "{x__y}.a" gives "x.y".
      return
        DecodePathElement(parameterElement.Path.Trim(ParameterRootStartSign[0], ParameterRootEndSign[0]));
    }

    public static bool HasParameterRoot(this PropertyPath path)
    {
      // Only the first segment is checked, so braces elsewhere in the path do not count.
      var rootPathElement = path.Root();

      return rootPathElement.Path.Length >= 3 // minimum number of characters in parameter root path element
             && rootPathElement.Path.StartsWith(ParameterRootStartSign)
             && rootPathElement.Path.EndsWith(ParameterRootEndSign);
    }

    private static string EncodePathElement(string pathElement)
    {
      return pathElement.Replace(".", EscapePathSeparatorSign);
    }

    private static string DecodePathElement(string pathElement)
    {
      return pathElement.Replace(EscapePathSeparatorSign, ".");
    }
  }
}
