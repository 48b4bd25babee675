using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// The ISpaceConverter interface defines methods for converters than can convert between two different
    /// spaces. All dimensions are expected to be defined using XY positioning with (0,0) as the center of the
    /// tracked display. Increasing x value moves to the right, and increasing y value moves upwards.
    /// All data is expected to be defined relative to the topmost parent (root-most) of a window hierarchy.
    /// </summary>
    public interface ISpaceConverter<TType, TObject>
    {
        /// <summary>
        /// The key this converter is registered under in the converter dictionary.
        /// </summary>
        TType ConverterFor { get; }
        /// <summary>
        /// Converts the object in place; there is no return value.
        /// </summary>
        void ToMmSpace(TObject obj, bool checkForCachedData);
        void ToPixelSpace(TObject obj);
    }
}
