/*
 * Holds the product definition values for a license. It can be filled in three ways: left empty,
 * copied from an XML-serialized LicenseBlob in a template file, or built from constructor
 * arguments. In the last case a dotted version string is split into Major and Minor. ToString
 * prints all ten values as aligned label/value lines.
 */
namespace Tobii.Licensing
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    public class LicenseBlob
    {
        public LicenseBlob()
        {
        }

        /// <summary>
        /// If the file is missing or does not hold a serialized LicenseBlob, no exception is thrown
        /// and every property keeps its default (0, null, false).
        /// </summary>
        public LicenseBlob(string templateFilePath)
        {
            if (File.Exists(templateFilePath))
            {
                using (XmlReader reader = XmlReader.Create(new StreamReader(templateFilePath), new XmlReaderSettings { CloseInput = true }))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(LicenseBlob));
                    // CanDeserialize checks that the root element matches the LicenseBlob type, so
                    // an unrelated XML file silently leaves the properties unset.
                    if (ser.CanDeserialize(reader))
                    {
                        // The serializer creates a separate instance, so its values must be copied
                        // onto this one field by field; a property added to the class must also be
                        // added to this list.
                        LicenseBlob other = (LicenseBlob)ser.Deserialize(reader);

                        this.ProductId = other.ProductId;
                        this.Major = other.Major;
                        this.Minor = other.Minor;
                        this.ProductName = other.ProductName;
                        this.PersistenceKey = other.PersistenceKey;
                        this.PublicKey = other.PublicKey;
                        this.EncryptionKey = other.EncryptionKey;
                        this.Vendor = other.Vendor;
                        this.Live = other.Live;
                        this.StorageStrategy = other.StorageStrategy;
                    }
                }
            }
        }

        public LicenseBlob(
            int productId,
            string productName,
            string persistenceKey,
            string publicKey,
            string encryptionKey,
            string version,
            string vendor,
            bool live,
            StorageStrategy storageStrategy)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // For "2.5" this yields [2, 5], giving Major 2 and Minor 5. Parts past the second are
            // parsed but ignored. "2" yields a single element, so reading parts[1] throws
            // IndexOutOfRangeException.
            var parts = SplitConverter(version, new[] { "." });
            this.ProductId = productId;
            this.Major = parts[0];
            this.Minor = parts[1];
            this.ProductName = productName;
            this.PersistenceKey = persistenceKey;
            this.PublicKey = publicKey;
            this.EncryptionKey = encryptionKey;
            this.Vendor = vendor;
            this.Live = live;
            this.StorageStrategy = storageStrategy;
        }

        public int ProductId { get; set; }

        public string ProductName { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public string PersistenceKey { get; set; }

        public string PublicKey { get; set; }

        public string EncryptionKey { get; set; }

        public string Vendor { get; set; }

        public bool Live { get; set; }

        public StorageStrategy StorageStrategy { get; set; }

        public override string ToString()
        {
            // Items 0–9 are labels right-aligned in 20 characters, item 10 is the line break, and
            // items 11–20 are the values. For example, "Product id:" (11 characters) gets 9
            // leading spaces before " 42".
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0,20} {11}{10}{1,20} {12}{10}{2,20} {13}{10}{3,20} {14}{10}{4,20} {15}{10}{5,20} {16}{10}{6,20} {17}{10}{7,20} {18}{10}{8,20} {19}{10}{9,20} {20}{10}",
                "Product id:",
                "Major:",
                "Minor:",
                "Product name:",
                "Persistence key:",
                "Public key:",
                "Encryption key:",
                "Vendor:",
                "Live:",
                "Storage strategy:",
                Environment.NewLine,
                this.ProductId,
                this.Major,
                this.Minor,
                this.ProductName,
                this.PersistenceKey,
                this.PublicKey,
                this.EncryptionKey,
                this.Vendor,
                this.Live,
                this.StorageStrategy);
        }

        private static int[] SplitConverter(string version, string[] splitter)
        {
            // StringSplitOptions.None keeps empty entries, so "2..5" gives an empty part and
            // int.Parse throws FormatException; int.Parse also uses the current culture.
            return version.Split(splitter, StringSplitOptions.None).Select(int.Parse).ToArray();
        }
    }
}
