/*
 * Loads avatars with the loader's own operation pipeline, in which MetadataFromCache replaces the
 * normal metadata step. The constructor makes sure an Avatars folder exists under
 * persistentDataPath and reads the caching flag from the loader settings. LoadAvatar either
 * delegates to the base LoadAvatar with event-based callbacks or runs Load. Load reports the
 * result through the stored callbacks.
 */
using System;
using System.IO;
using System.Threading;
using ReadyPlayerMe.AvatarLoader;
using ReadyPlayerMe.Core;
using UnityEngine;

/// <summary>
/// Uses the operations of the Ready Player Me SDK's AvatarObjectLoader to load avatars, reading the avatar
/// metadata from the local cache when it is present.
/// </summary>
public class TobiiAvatarLoader : AvatarObjectLoader
{
    private readonly bool avatarCachingEnabled;
    private Action<GameObject, AvatarMetadata> _onAvatarLoaded;
    private Action _onAvatarFailed;
    private Action<GameObject, AvatarMetadata> _onUpdateLoaded;
    private Action _onUpdateFailed;
    private bool updateHandlersAdded;
    private string avatarsDirectory = Path.Combine(Application.persistentDataPath, "Avatars");

    public TobiiAvatarLoader() : base(true)
    {
        DirectoryUtility.DefaultAvatarFolder = "Avatars";
        if (!Directory.Exists(avatarsDirectory))
        {
            Directory.CreateDirectory(avatarsDirectory);
        }
        var settings = AvatarLoaderSettings.LoadSettings();
        // Unity's object-to-bool conversion is false for missing settings, so caching is then off.
        avatarCachingEnabled = settings && settings.AvatarCachingEnabled;
    }

    public void LoadAvatar(string url, Action<GameObject, AvatarMetadata> onAvatarLoaded, Action onAvatarFailed, bool checkForUpdate)
    {
        if (checkForUpdate)
        {
            // Handlers are added once; each call replaces the callbacks they invoke.
            _onUpdateLoaded = onAvatarLoaded;
            _onUpdateFailed = onAvatarFailed;
            if (!updateHandlersAdded)
            {
                OnFailed += (sender, arg) => _onUpdateFailed?.Invoke();
                OnCompleted += (sender, arg) => _onUpdateLoaded?.Invoke(arg.Avatar, arg.Metadata);
                updateHandlersAdded = true;
            }
            // This path uses the base class pipeline and its OnCompleted and OnFailed events
            // instead of Load.
            LoadAvatar(url);
        }
        else
        {
            _onAvatarLoaded = onAvatarLoaded;
            _onAvatarFailed = onAvatarFailed;
            Load(url);
        }
    }

    private async void Load(string url)
    {
        var context = new AvatarContext();
        context.Url = url;
        context.SaveInProjectFolder = SaveInProjectFolder;
        context.AvatarCachingEnabled = avatarCachingEnabled;

        context.AvatarConfig = AvatarConfig;
        context.ParametersHash = AvatarCache.GetAvatarConfigurationHash(AvatarConfig);

        // The steps run in this order; MetadataFromCache throws while AvatarUri is still default,
        // so UrlProcessor must come first.
        IOperation<AvatarContext>[] operations =
        {
            new UrlProcessor(),
            new MetadataFromCache(),
            new AvatarDownloader(false),
            (IOperation<AvatarContext>) Importer ?? new GltFastAvatarImporter(GLTFDeferAgent), // Allow for custom override of importer
            new AvatarProcessor()
        };

        var executor = new OperationExecutor<AvatarContext>(operations);
        executor.Timeout = Timeout;

        // Only CustomException is reported through the failure callback.
        try
        {
            context = await executor.Execute(context);
        }
        catch (CustomException)
        {
            _onAvatarFailed?.Invoke();
            return;
        }

        // On success the context's Data is the avatar GameObject; it is activated and gets an
        // AvatarData holding its name and metadata before the callback runs.
        var avatar = (GameObject) context.Data;
        avatar.SetActive(true);
        var avatarData = avatar.AddComponent<AvatarData>();
        avatarData.AvatarId = avatar.name;
        avatarData.AvatarMetadata = context.Metadata;
        _onAvatarLoaded?.Invoke(avatar, context.Metadata);
    }
}
