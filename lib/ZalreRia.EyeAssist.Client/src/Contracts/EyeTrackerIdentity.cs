namespace ZalreRia.EyeAssist.Client.Contracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The connected eye tracker as the server knows it.
    /// </summary>
    [DataContract]
    public class EyeTrackerIdentity
    {
        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }
}
