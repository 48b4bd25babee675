/*
 * An ambient light level sample: a timestamp plus a status that may be null.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel
{
    #region ClassDeclaration
    public class AmbientLightLevelData
    #endregion
    {
        #region Properties
        public Timestamp Timestamp { get; set; }
        public AmbientLightLevelStatus? Status { get; set; }
        #endregion
    }
}
