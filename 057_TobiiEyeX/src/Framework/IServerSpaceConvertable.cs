using Tobii.EyeX.Common;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Objects that can be converted from client space to server space.
    /// </summary>
    public interface IServerSpaceConvertable
    {
        /// <summary>
        /// Perform the conversion using the supplied space convertor.
        /// </summary>
        /// <param name="spaceChanger"></param>
        void ConvertToServerCoordinates(ISpaceChanger spaceChanger);
    }
}
