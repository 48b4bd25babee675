using System;
using System.Runtime.Serialization;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    /// <summary>
    ///     An object representing a comment for a version of software.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VersionComment : DomainObject
    {
        #region --- Constructors ---

        /// <summary>
        ///     Initializes a new instance of the <see cref="VersionComment"/> class.
        /// </summary>
        public VersionComment() { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VersionComment"/> class.
        /// </summary>
        /// <param name="basedOn">The object to create the <see cref="VersionComment"/> based on.</param>
        public VersionComment(object basedOn) : base(basedOn) { }

        #endregion

        #region --- ORModel derived properties ---

        /// <summary>
        ///     Gets or sets the comment id.
        /// </summary>
        [PropertyTarget("id")]
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        ///     Gets or sets the header of the comment.
        /// </summary>
        [PropertyTarget("header")]
        [DataMember]
        public string Header { get; set; }

        /// <summary>
        ///     Gets or sets the body of the comment.
        /// </summary>
        [PropertyTarget("body")]
        [DataMember]
        public string Body { get; set; }
        #endregion
    }
}
