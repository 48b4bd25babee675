using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Dictionary with client property names and their values.
    /// </summary>
    [Serializable]
    public sealed class ClientPropertyDictionary : Dictionary<string, string>, ICloneable
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ClientPropertyDictionary()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ClientPropertyDictionary(IDictionary<string, string> data)
            : base(data)
        {
        }

        /// <summary>
        /// A [Serializable] Dictionary subclass needs this constructor for binary deserialization;
        /// removing it makes deserialization fail.
        /// </summary>
        private ClientPropertyDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Clones the current dictionary.
        /// </summary>
        /// <returns>The clone instance</returns>
        public object Clone()
        {
            // This is a shallow copy. That is enough here because strings are immutable.
            return new ClientPropertyDictionary(this);
        }

        /// <summary>
        /// Compares this client property dictionary with another object.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True if the objects are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            ClientPropertyDictionary other = obj as ClientPropertyDictionary;
            // Comparing counts first means the key loop below only has to check one direction.
            if (other == null || other.Count != Count)
            {
                return false;
            }

            foreach (string key in Keys)
            {
                string value;
                // Keys are matched with the other dictionary's comparer, and values with ordinal
                // string equality.
                if (!other.TryGetValue(key, out value) || !string.Equals(this[key], value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hashcode of this client property dictionary.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
            // Count is used as the hash: dictionaries that are equal always have the same count,
            // so the hash stays consistent with Equals.
            return Count;
        }
    }
}
