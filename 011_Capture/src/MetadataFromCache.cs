/*
 * An avatar loading step that fills the context's Metadata from the local metadata file when one
 * exists, and otherwise downloads it. After a download it decides whether an update is required
 * and saves the file when it is.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ReadyPlayerMe.AvatarLoader;

public class MetadataFromCache : MetadataDownloader
{
    public new async Task<AvatarContext> Execute(AvatarContext context, CancellationToken token)
    {
        // A default AvatarUri means no earlier step has filled in the URI, so the step cannot
        // continue.
        if (context.AvatarUri.Equals(default(AvatarUri)))
        {
            throw new InvalidDataException($"Expected cast {typeof(string)}");
        }

        if (File.Exists(context.AvatarUri.LocalMetadataPath))
        {
            context.Metadata = AvatarMetadata.LoadFromFile(context.AvatarUri.LocalMetadataPath);
        }
        else
        {
            var metadata = await base.Download(context.AvatarUri.MetadataUrl, token);
            context = UpdateContext(context, metadata);

            if (context.IsUpdateRequired)
            {
                SaveMetadataToFile(context);
            }
        }

        return context;
    }

    private AvatarContext UpdateContext(AvatarContext avatarContext, AvatarMetadata metadata)
    {
        avatarContext.Metadata = metadata;
        avatarContext.IsUpdateRequired = IsUpdateRequired(avatarContext);
        return avatarContext;
    }

    private void SaveMetadataToFile(AvatarContext avatarContext)
    {
        avatarContext.Metadata.SaveToFile(avatarContext.AvatarUri.Guid, avatarContext.AvatarUri.LocalMetadataPath, avatarContext.SaveInProjectFolder);
    }

    /// <summary>
    /// An update is always required when saving into the project folder or when caching is off;
    /// otherwise the downloaded metadata is compared with the metadata read from the local path.
    /// </summary>
    private static bool IsUpdateRequired(AvatarContext context)
    {
        if (context.SaveInProjectFolder || !context.AvatarCachingEnabled) return true;

        var localMetadata = AvatarMetadata.LoadFromFile(context.AvatarUri.LocalMetadataPath);
        return AvatarMetadata.IsUpdated(context.Metadata, localMetadata);
    }
}
