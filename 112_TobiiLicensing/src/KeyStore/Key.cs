/*
 * Holds one stored license as a triple of activation key, computer key and computer id, the shape
 * that key stores return from ReadKeys.
 */
using System;

namespace Tobii.Licensing.KeyStore
{
    [Serializable]
    public class Key
    {
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public string ComputerId { get; set; }

        /// <summary>
        /// Needed for serialization.
        /// </summary>
        public Key()
        { }
    }
}
