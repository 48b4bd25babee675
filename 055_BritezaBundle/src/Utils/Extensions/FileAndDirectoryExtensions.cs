/*
 * Path-string helpers that delete or create files and directories only when needed. Each returns
 * false only for a null or whitespace path and true otherwise, even when nothing existed; file
 * system exceptions, such as the one from deleting a non-empty directory with recursive false,
 * propagate to the caller.
 */
using System.IO;

namespace Briteza.Bundle.Utils.Extensions;

public static class FileAndDirectoryExtensions
{
    public static bool DeleteDirectory(this string path, bool recursive = true)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        if (Directory.Exists(path))
        {
            Directory.Delete(path, recursive);
        }

        return true;
    }

    public static bool CreateDirectory(this string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return true;
    }

    public static bool DeleteFile(this string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        return true;
    }

    public static bool DeleteFileOrDirectory(this string path, bool recursive = true)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Both deletions are attempted, so a path that names either kind is removed.
        path.DeleteFile();
        path.DeleteDirectory(recursive);

        return true;
    }
}
