using Tobii.EyeX.Common;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Objects that can be converted from server space to client space.
    /// </summary>
    public interface IClientSpaceConvertable
    {
        /// <summary>
        /// Perform the conversion using the supplied space convertor.
        /// </summary>
        /// <param name="spaceChanger"></param>
        void ConvertToClientCoordinates(ISpaceChanger spaceChanger);
    }
}
