/*
 * Pan settings for the mouse: which scroll action to use, whether the cursor moves and in which
 * region, with converters for text conversion.
 */
using System.ComponentModel;
using Tobii.EyeX.Interaction.Core.Input.Generic;
using Tobii.EyeX.Interaction.Core.Input.Generic.Converters;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class MousePanMethod : PanMethod
    {
        [TypeConverter(typeof(MouseScrollActionConverter))]
        public MouseScrollAction MouseScrollAction { get; set; }
        public bool MoveMouse { get; set; }
        [TypeConverter(typeof(MouseCursorMoveRegionConverter))]
        public MouseCursorMoveRegion MouseCursorMoveRegion { get; set; }
    }
}
