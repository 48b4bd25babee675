using System;
using System.Runtime.Serialization;
using System.Windows;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Client data about an on screen object. This object is used to share information through the
    /// <see cref="IServerFacade"/> about regions or group of regions.
    /// </summary>
    /// <remarks>
    /// An important part of the client object data is the <see cref="IInteractionProperties"/>, which controls
    /// how the region or region group is being interacted with. It is typically the Viewers that
    /// set these properties, but Plugins can get and set these properties as well. At the
    /// very least, it is recommended for Viewers to always set the <see cref="Enabled"/> property.
    /// </remarks>
    [DataContract]
    public class ClientObjectData : IInteractionProperties
    {
        /// <summary>
        /// ObjectId is fixed at construction; every other member starts null or at its default.
        /// </summary>
        public ClientObjectData(Guid objectId)
        {
            ObjectId = objectId;
        }

        [DataMember]
        public Guid ObjectId { get; private set; }

        /// <summary>
        /// With EmitDefaultValue false, unset members are left out of the serialized data, so
        /// receivers can tell unset from set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ClientObjectType Type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Rect? BoundingRect { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? Enabled { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? DwellTime { get; set; }

        /// <summary>
        /// CanActivate is written even when null, unlike the other optional members.
        /// </summary>
        [DataMember(EmitDefaultValue = true)]
        public bool? CanActivate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? ModallyExclusive { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? HideFeedbackIndicator { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? AlwaysInteractive { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ActivationMethod? ActivationMethod { get; set; }
    }
}
