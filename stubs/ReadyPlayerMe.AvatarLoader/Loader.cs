// Stands in for the avatar-loading SDK's loader (ReadyPlayerMe.AvatarLoader): it resolves an avatar
// address, downloads the metadata and the binary glTF model (http, https or file addresses),
// builds the model's node tree and blend shape names into game objects, and reports the result.
// Meshes and materials are not rebuilt: the avatar's art stays a blank placeholder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadyPlayerMe.Core;
using UnityEngine;

namespace ReadyPlayerMe.AvatarLoader
{
    public class CompletionEventArgs : EventArgs
    {
        public string Url;
        public GameObject Avatar;
        public AvatarMetadata Metadata;
    }

    public class FailureEventArgs : EventArgs
    {
        public string Url;
        public string Message;
    }

    public class GLTFDeferAgent
    {
    }

    public class AvatarObjectLoader
    {
        public AvatarObjectLoader(bool useDefaultGLTFDeferAgent = true)
        {
            if (useDefaultGLTFDeferAgent)
                GLTFDeferAgent = new GLTFDeferAgent();
        }

        public event EventHandler<FailureEventArgs> OnFailed;
        public event EventHandler<CompletionEventArgs> OnCompleted;

        public bool SaveInProjectFolder { get; set; }
        public AvatarConfig AvatarConfig { get; set; }
        public IOperation<AvatarContext> Importer { get; set; }
        public GLTFDeferAgent GLTFDeferAgent { get; set; }

        /// <summary>
        /// Seconds a load may take.
        /// </summary>
        public int Timeout { get; set; } = 60;

        /// <summary>
        /// Returns at once; OnCompleted or OnFailed follows.
        /// </summary>
        public async void LoadAvatar(string url)
        {
            var settings = AvatarLoaderSettings.LoadSettings();
            var context = new AvatarContext
            {
                Url = url,
                SaveInProjectFolder = SaveInProjectFolder,
                AvatarCachingEnabled = settings && settings.AvatarCachingEnabled,
                AvatarConfig = AvatarConfig,
                ParametersHash = AvatarCache.GetAvatarConfigurationHash(AvatarConfig),
            };
            var executor = new OperationExecutor<AvatarContext>(new[]
            {
                new UrlProcessor(),
                new MetadataDownloader(),
                new AvatarDownloader(),
                Importer ?? new GltFastAvatarImporter(GLTFDeferAgent),
                new AvatarProcessor(),
            });
            executor.Timeout = Timeout;
            try
            {
                context = await executor.Execute(context);
            }
            catch (CustomException e)
            {
                Debug.Log("Avatar loading failed: " + e.Message);
                OnFailed?.Invoke(this, new FailureEventArgs { Url = url, Message = e.Message });
                return;
            }
            OnCompleted?.Invoke(this, new CompletionEventArgs { Url = url, Avatar = (GameObject)context.Data, Metadata = context.Metadata });
        }
    }

    internal static class WebFile
    {
        public static async Task<byte[]> Download(string url, CancellationToken token)
        {
            using (var client = new WebClient())
            using (token.Register(client.CancelAsync))
            {
                return await client.DownloadDataTaskAsync(new Uri(url));
            }
        }
    }

    /// <summary>
    /// Takes an address of a binary glTF model (.glb) and derives the metadata address beside it
    /// and the local cache paths.
    /// </summary>
    public class UrlProcessor : IOperation<AvatarContext>
    {
        public Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
        {
            if (!Uri.TryCreate(context.Url?.Trim() ?? string.Empty, UriKind.Absolute, out var uri)
                || !uri.AbsolutePath.EndsWith(".glb", StringComparison.OrdinalIgnoreCase))
            {
                throw new CustomException("Invalid avatar URL: " + context.Url);
            }
            var guid = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
            var folder = Path.Combine(Application.persistentDataPath, DirectoryUtility.DefaultAvatarFolder, guid);
            var path = uri.GetLeftPart(UriPartial.Path);
            context.AvatarUri = new AvatarUri
            {
                Guid = guid,
                ModelUrl = uri.AbsoluteUri,
                LocalModelPath = Path.Combine(folder, guid + ".glb"),
                MetadataUrl = path.Substring(0, path.Length - ".glb".Length) + ".json",
                LocalMetadataPath = Path.Combine(folder, guid + ".json"),
            };
            return Task.FromResult(context);
        }
    }

    public class MetadataDownloader : IOperation<AvatarContext>
    {
        public async Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
        {
            context.Metadata = await Download(context.AvatarUri.MetadataUrl, token);
            var cached = File.Exists(context.AvatarUri.LocalMetadataPath) ? AvatarMetadata.LoadFromFile(context.AvatarUri.LocalMetadataPath) : null;
            context.IsUpdateRequired = context.SaveInProjectFolder || !context.AvatarCachingEnabled || AvatarMetadata.IsUpdated(context.Metadata, cached);
            if (context.IsUpdateRequired && context.AvatarCachingEnabled)
                context.Metadata.SaveToFile(context.AvatarUri.Guid, context.AvatarUri.LocalMetadataPath, context.SaveInProjectFolder);
            return context;
        }

        public async Task<AvatarMetadata> Download(string url, CancellationToken token)
        {
            var json = Encoding.UTF8.GetString(await WebFile.Download(url, token));
            return JsonConvert.DeserializeObject<AvatarMetadata>(json, new Newtonsoft.Json.Converters.StringEnumConverter());
        }
    }

    /// <summary>
    /// Uses the cached model unless an update is required; otherwise downloads it and, unless kept
    /// in memory only, saves it to the cache.
    /// </summary>
    public class AvatarDownloader : IOperation<AvatarContext>
    {
        private readonly bool downloadInMemory;

        public AvatarDownloader(bool downloadInMemory = false)
        {
            this.downloadInMemory = downloadInMemory;
        }

        public async Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
        {
            var localPath = context.AvatarUri.LocalModelPath;
            if (!context.IsUpdateRequired && File.Exists(localPath))
            {
                context.Bytes = File.ReadAllBytes(localPath);
                return context;
            }
            context.Bytes = await WebFile.Download(context.AvatarUri.ModelUrl, token);
            if (!downloadInMemory)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                File.WriteAllBytes(localPath, context.Bytes);
            }
            return context;
        }
    }

    /// <summary>
    /// Builds game objects from a binary glTF model: one per node, with the node's name, transform
    /// (turned from the right-handed model space to the engine's left-handed one) and children, and
    /// a skinned mesh renderer carrying the blend shape names of a node's mesh.
    /// </summary>
    public class GltFastAvatarImporter : IOperation<AvatarContext>
    {
        private const uint Magic = 0x46546C67;
        private const uint JsonChunk = 0x4E4F534A;

        public GltFastAvatarImporter(GLTFDeferAgent deferAgent)
        {
        }

        public Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
        {
            JObject gltf;
            using (var reader = new BinaryReader(new MemoryStream(context.Bytes)))
            {
                if (reader.ReadUInt32() != Magic)
                    throw new CustomException("The avatar model is not a binary glTF file.");
                reader.ReadUInt32();
                reader.ReadUInt32();
                var jsonLength = reader.ReadInt32();
                if (reader.ReadUInt32() != JsonChunk)
                    throw new CustomException("The avatar model has no JSON chunk.");
                gltf = JObject.Parse(Encoding.UTF8.GetString(reader.ReadBytes(jsonLength)));
            }

            var nodes = gltf["nodes"]?.ToArray() ?? new JToken[0];
            var objects = nodes.Select((n, i) => new GameObject((string)n["name"] ?? "Node" + i)).ToArray();
            for (var i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];
                var transform = objects[i].transform;
                if (node["translation"] is JArray t)
                    transform.localPosition = new Vector3(-(float)t[0], (float)t[1], (float)t[2]);
                if (node["rotation"] is JArray r)
                    transform.localRotation = new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]);
                if (node["scale"] is JArray s)
                    transform.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
                foreach (var child in node["children"]?.Values<int>() ?? Enumerable.Empty<int>())
                    objects[child].transform.SetParent(transform, false);
                if (node["mesh"] != null)
                {
                    var mesh = new Mesh { name = (string)gltf["meshes"][(int)node["mesh"]]["name"] };
                    foreach (var shape in gltf["meshes"][(int)node["mesh"]]["extras"]?["targetNames"]?.Values<string>() ?? Enumerable.Empty<string>())
                        mesh.AddBlendShapeFrame(shape, 100, null, null, null);
                    objects[i].AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
                }
            }

            var root = new GameObject("Avatar");
            var scene = gltf["scenes"]?[(int?)gltf["scene"] ?? 0];
            foreach (var index in scene?["nodes"]?.Values<int>() ?? Enumerable.Empty<int>())
                objects[index].transform.SetParent(root.transform, false);
            context.Data = root;
            return Task.FromResult(context);
        }
    }

    /// <summary>
    /// Names the imported avatar after its id.
    /// </summary>
    public class AvatarProcessor : IOperation<AvatarContext>
    {
        public Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
        {
            ((GameObject)context.Data).name = context.AvatarUri.Guid;
            return Task.FromResult(context);
        }
    }
}
