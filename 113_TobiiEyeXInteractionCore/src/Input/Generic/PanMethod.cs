/*
 * Base for pan settings that carries a PanningProfile read from text through
 * PanningProfileConverter.
 */
using System.ComponentModel;
using Tobii.EyeX.Interaction.Core.Input.Generic.Converters;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    public abstract class PanMethod
    {
        [TypeConverter(typeof(PanningProfileConverter))]
        public PanningProfile PanningProfile { get; set; }
    }
}
