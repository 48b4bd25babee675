namespace Tobii.Experience.Streaming.DeviceAdapter.Camera
{
  using Domain.CommandInterfaces.CameraSelection;

  /// <summary>
  /// A camera reported by the device, compared by Name and DevicePath only.
  /// </summary>
  public class Camera : ICamera
  {
    internal Camera(long timestamp, string name, string devicePath, bool isSelected)
    {
      Timestamp = timestamp;
      Name = name;
      DevicePath = devicePath;
      IsSelected = isSelected;
    }

    public long Timestamp { get; }

    public string Name { get; }

    public string DevicePath { get; }

    public bool IsSelected { get; }

    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Timestamp and IsSelected are left out of equality, so the same camera with a different
    /// selection state still compares equal.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as Camera);

    public bool Equals(Camera c)
    {
      // If parameter is null, return false.
      if (ReferenceEquals(c, null))
      {
        return false;
      }

      // Optimization for a common success case.
      if (ReferenceEquals(this, c))
      {
        return true;
      }

      // If run-time types are not exactly the same, return false.
      if (GetType() != c.GetType())
      {
        return false;
      }

      // Return true if the fields match.
      // Note that the base class is not invoked because it is
      // System.Object, which defines Equals as reference equality.
      return (Name == c.Name) && (DevicePath == c.DevicePath);
    }

    /// <summary>
    /// The hash uses the same two fields as Equals to keep the two consistent. Null strings are
    /// allowed here.
    /// </summary>
    public override int GetHashCode() => (Name, DevicePath).GetHashCode();

    /// <summary>
    /// Reference checks come first so that null operands never reach Equals.
    /// </summary>
    public static bool operator ==(Camera lhs, Camera rhs)
    {
      // Check for null on left side.
      if (ReferenceEquals(lhs, null))
      {
        if (ReferenceEquals(rhs, null))
        {
          // null == null = true.
          return true;
        }

        // Only the left side is null.
        return false;
      }
      // Equals handles case of null on right side.
      return lhs.Equals(rhs);
    }

    public static bool operator !=(Camera lhs, Camera rhs)
    {
      return !(lhs == rhs);
    }
  }
}
