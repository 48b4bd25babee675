/*
 * Bit flags that combine into one value; Zooming is an alias of JumpZooming (128), and
 * NavigationMode is PanningMode | JumpPanning = 4 + 8 = 12.
 */
using System;

namespace Tobii.EyeX.Core.Nodes
{
    [Flags]
    internal enum EngineInteractionModes
    {
        Idle = 0,
        ActivationMode = 1,
        Activating = 2,
        PanningMode = 4,
        JumpPanning = 8,
        AutoPanToggle = 16,
        JumpZooming = 128,
        Zooming = JumpZooming,
        NavigationMode = PanningMode | JumpPanning
    }
}
