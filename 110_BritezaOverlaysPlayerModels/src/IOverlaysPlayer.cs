/*
 * Contract for an overlay player: it loads an overlay from a file path or an Overlay object,
 * plays, stops and unloads it, and exposes the page name, active regions, running state and loaded
 * file path.
 */
using System;
using System.Collections.Generic;
using Briteza.Overlays.Core.Models.Overlays;
using Briteza.Overlays.Player.Models.Region;

namespace Briteza.Overlays.Player.Models
{
    public interface IOverlaysPlayer
    {
        /// <summary>
        /// EventHandler carries no page data, so handlers read OverlayPageName and ActiveRegions.
        /// </summary>
        event EventHandler OverlayPageUpdated;
        string OverlayPageName { get; }
        string OverlayFileExtension { get; }
        IEnumerable<OverlaysRegion> ActiveRegions { get; }
        bool IsRunning { get; }
        string CurrentOverlayFilePath { get; }
        void Load(string filePath);
        void Load(Overlay overlay);
        void Unload();
        void Play();
        void Stop();
    }
}
