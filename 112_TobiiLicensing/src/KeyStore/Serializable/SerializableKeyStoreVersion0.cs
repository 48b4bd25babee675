/*
 * Gives the XML shape of one stored license: a KeyStore root element holding the activation key,
 * computer key and computer id.
 */
using System;
using System.Xml.Serialization;

namespace Tobii.Licensing.KeyStore.Serializable
{
    [Serializable]
    [XmlRoot(ElementName = "KeyStore")]
    public class SerializableKeyStoreVersion0  // Must be public because of XmlSerializer.
    {
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public string ComputerId { get; set; }
    }
}
