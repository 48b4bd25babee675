using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    /// <summary>
    ///     Represents licensing information of a specific version of an application.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VersionLicensingInformation : DomainObject
    {
        #region --- Constructors ---

        /// <summary>
        ///     Initializes a new instance of the <see cref="VersionLicensingInformation"/> class.
        /// </summary>
        public VersionLicensingInformation()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VersionLicensingInformation"/> class.
        /// </summary>
        /// <param name="basedOn">The object to create the <see cref="VersionLicensingInformation"/> based on.</param>
        public VersionLicensingInformation(object basedOn) : base(basedOn)
        {
        }

        #endregion
        #region --- Properties ---

        /// <summary>
        /// Gets or sets the version id.
        /// </summary>
        [PropertyTarget("version_id")]
        [DataMember]
        public long VersionId { get; set; }

        /// <summary>
        /// Gets or sets the licensing information.
        /// </summary>
        [PropertyTarget("licensing_information")]
        [DataMember]
        public string LicensingInformation { get; set; }

        #endregion
    }
}
