/*
 * Converts between two Win32Point types by copying X and Y, and formats a point as text; for
 * example, X 10 and Y 20 become "[10, 20]".
 */
namespace Tobii.EyeX.Interaction.Core.Extensions
{
  public static class Win32PointExtensions
  {
    public static global::Tobii.Common.Interop.Win32Point ToNewWin32Point(this global::Tobii.EyeX.Common.Interop.Win32Point oldPoint)
    {
      return new global::Tobii.Common.Interop.Win32Point(oldPoint.X, oldPoint.Y);
    }

    public static global::Tobii.EyeX.Common.Interop.Win32Point ToOldWin32Point(this global::Tobii.Common.Interop.Win32Point oldPoint)
    {
      return new global::Tobii.EyeX.Common.Interop.Win32Point(oldPoint.X, oldPoint.Y);
    }

    public static string ValueString(this global::Tobii.Common.Interop.Win32Point point)
    {
      return $"[{point.X}, {point.Y}]";
    }
  }
}
