// Stands in for the avatar-loading SDK's data types (ReadyPlayerMe.AvatarLoader): the loading
// context, the avatar's address and local cache paths, its metadata, settings and cache helpers.
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ReadyPlayerMe.AvatarLoader
{
    public enum BodyType
    {
        None,
        FullBody,
        HalfBody,
    }

    public class AvatarConfig : ScriptableObject
    {
    }

    public struct AvatarUri
    {
        public string Guid;
        public string ModelUrl;
        public string LocalModelPath;
        public string MetadataUrl;
        public string LocalMetadataPath;
    }

    public class AvatarContext
    {
        public string Url;
        public AvatarUri AvatarUri;
        public AvatarMetadata Metadata;
        public AvatarConfig AvatarConfig;
        public string ParametersHash;
        public bool SaveInProjectFolder;
        public bool AvatarCachingEnabled;
        public bool IsUpdateRequired;
        public byte[] Bytes;
        /// <summary>
        /// The result of the last operation: the imported avatar object after import.
        /// </summary>
        public object Data;
    }

    public class AvatarMetadata
    {
        [JsonProperty("bodyType")]
        public BodyType BodyType;

        [JsonProperty("updatedAt")]
        public DateTime LastModified;

        public static AvatarMetadata LoadFromFile(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<AvatarMetadata>(File.ReadAllText(path)) : new AvatarMetadata();
        }

        public static bool IsUpdated(AvatarMetadata latest, AvatarMetadata cached)
        {
            return cached == null || latest.LastModified != cached.LastModified;
        }

        public void SaveToFile(string guid, string path, bool saveInProjectFolder)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
    }

    /// <summary>
    /// Attached to a loaded avatar to tell which avatar it is.
    /// </summary>
    public class AvatarData : MonoBehaviour
    {
        public string AvatarId;
        public AvatarMetadata AvatarMetadata;
    }

    public class AvatarLoaderSettings : ScriptableObject
    {
        public bool AvatarCachingEnabled;

        /// <summary>
        /// Null when the player was built without the settings asset.
        /// </summary>
        public static AvatarLoaderSettings LoadSettings()
        {
            return Resources.Load<AvatarLoaderSettings>("AvatarLoaderSettings");
        }
    }

    public static class DirectoryUtility
    {
        /// <summary>
        /// Folder under the persistent data path that holds downloaded avatars.
        /// </summary>
        public static string DefaultAvatarFolder { get; set; } = "Avatars";
    }

    public static class AvatarCache
    {
        /// <summary>
        /// Empty without a configuration; otherwise tells configurations apart by name.
        /// </summary>
        public static string GetAvatarConfigurationHash(AvatarConfig avatarConfig)
        {
            return avatarConfig ? avatarConfig.name.GetHashCode().ToString("x8") : string.Empty;
        }
    }
}
