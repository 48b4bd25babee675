/*
 * Finds every .ovl file under the Overlays folder and its subfolders, and returns an empty list if
 * the lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Briteza.Overlays.Core.Utils;

namespace Briteza.Phoenix.Overlay.Wpf.Utils;

///<summary>A collection of Overlays related utility methods.</summary>
public static class OverlaysUtils
{
    ///<summary>Gets all available Overlay files.</summary>
    public static IEnumerable<string> GetOverlaysFiles()
    {
        try
        {
            // SearchOption.AllDirectories makes the search include files in nested folders as well
            // as the top folder.
            return Directory.GetFiles(Paths.OverlaysFolderPath, "*.ovl", SearchOption.AllDirectories);
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Failed to get Overlay files from: {Paths.OverlaysFolderPath}!\n{ex}");
            // The exception is written to Trace and replaced by an empty array, so a failed lookup
            // looks the same as finding no files.
            return Array.Empty<string>();
        }
    }
}
