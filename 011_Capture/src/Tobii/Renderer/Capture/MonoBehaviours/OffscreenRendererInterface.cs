/*
 * Enums that pick capture orientation, gamma conversion, chroma subsampling quality and debug
 * image format, each with explicit numeric values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tobii.Renderer.Capture.MonoBehaviours
{
    public enum Orientation
    {
        TopLeft = 0,
        BottomLeft = 1,
        /// <summary>
        /// An alias with value 1, so Default and BottomLeft compare equal.
        /// </summary>
        Default = BottomLeft,
    }

    public enum GammaConversion
    {
        None = 0,
        LinearToRec709 = 1,
        LinearTosRGB = 2,
    }

    public enum ChromaSubsampleQuality
    {
        Fast = 0,
        HQ = 1,
        /// <summary>
        /// An alias with value 0, equal to Fast.
        /// </summary>
        Default = Fast,
    }
}

namespace Tobii.Renderer.Capture
{
    public enum DebugFileOutputFormat
    {
        Png  = 0,
        Jpg  = 1,
        Tga  = 2,
        Exr  = 3,
    }
}
