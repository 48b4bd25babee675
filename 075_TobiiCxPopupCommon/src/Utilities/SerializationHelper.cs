using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Win32;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="item">The target object.</param>
        /// <param name="filename">The target file.</param>
        public static void Serialize(object item, string filename)
        {
            NTAccount everyoneIdentity = GetEveryoneSid();

            if (everyoneIdentity != null)
            {
                //Give everyone access to read and write/delete the file 
                FileSecurity fileSec = new FileSecurity();
                FileSystemAccessRule s = new FileSystemAccessRule(everyoneIdentity.ToString(), FileSystemRights.FullControl,
                                                                  AccessControlType.Allow);
                fileSec.AddAccessRule(s);

                using (FileStream stream = File.Create(filename, 1 << 5, FileOptions.None, fileSec))
                {
                    Serialize(item, stream);
                }
            }
            else
            {
                Log.Warn("Could not create Security Identifier for Everyone");

                //Check that the file exists or that the user has admin privileges
                //TITI-386 and TITI-385: Prevent serializing to the file if fileSec cannot be created and either there is already a file that will be overwritten or if not admin
                if (!File.Exists(filename) && WindowsSecurityUtils.IsCurrentUserAdmin)
                {
                    Log.Warn("Won't save state file due to incorrect conditions (TITI-386)");
                    //if there is no file then return, the config will be rebuilt based on tobii.internal
                    return;
                }

                using (FileStream stream = File.Create(filename))
                {
                    Serialize(item, stream);
                }
            }
        }

        static NTAccount GetEveryoneSid()
        {
            return new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;
        }

        private static void Serialize(object item, FileStream stream)
        {
            using (CustomXmlTextWriter writer = new CustomXmlTextWriter(stream))
            {
                Serialize(item, writer);
                writer.Flush();

                Kernel32.FlushFileBuffersWrapper(stream.SafeFileHandle);
            }
        }

        /// <summary>
        /// Serializes an object to XML using the specified XML writer.
        /// </summary>
        /// <param name="item">The target object.</param>
        /// <param name="writer">The XML writer.</param>
        /// <remarks>
        /// The type of item must be a known type or use the <c>KnownTypeAttribute</c>.
        /// </remarks>
        public static void Serialize(object item, XmlWriter writer)
        {
            DataContractSerializer ser = GetSerializer(item.GetType());
            ser.WriteStartObject(writer, item);
            ser.WriteObjectContent(writer, item);
            ser.WriteEndObject(writer);
        }

        /// <summary>
        /// Gets the DataContractSerializer for the specified object.
        /// </summary>
        /// <param name="type">
        /// Type of the object to get the serializer for.
        /// </param>
        /// <returns>
        /// The serializer to use when serializing an object with the
        /// specified type.
        /// </returns>
        public static DataContractSerializer GetSerializer(Type type)
        {
            return new DataContractSerializer(type,
                                              null,
                                              int.MaxValue,
                                              false,
                                              false,
                                              null);
        }

        /// <summary>
        /// Deserializes an object contained in the file with
        /// the given filename.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="filename">
        /// The name of the file containing the object.
        /// </param>
        /// <returns>The object.</returns>
        public static T Deserialize<T>(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new Exception(string.Format("File '{0}' does not exist.", filename));
            }

            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                return Deserialize<T>(fs);
            }
        }

        /// <summary>
        /// Deserializes an object contained in the stream.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="stream">
        /// The stream containing the object.
        /// </param>
        /// <returns>The object.</returns>
        static T Deserialize<T>(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                return (T)Deserialize(reader, typeof(T));
            }
        }

        /// <summary>
        /// Deserializes an object using the specified reader.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="System.Xml.XmlReader"/>.
        /// </param>
        /// <param name="type">
        /// The type of the object to deserialize.
        /// </param>
        /// <returns>The object.</returns>
        public static object Deserialize(XmlReader reader, Type type)
        {
            DataContractSerializer ser = GetSerializer(type);

            return ser.ReadObject(new MyReader(reader));
        }
    }
}
