/*
 * Registry helpers that read string and boolean values and write values under subkeys, disposing
 * each subkey they open.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace Briteza.Bundle.Utils.Extensions;

public static class RegistryExtensions
{
    public static string? Read(this RegistryKey? rootKey, string path, string key)
    {
        using var registryKey = rootKey?.OpenSubKey(path);
        if (registryKey == null)
        {
            // A missing subkey gives an empty string, while a missing or non-string value gives
            // null.
            return string.Empty;
        }

        return registryKey.GetValue(key) as string;
    }

    public static void Create(this RegistryKey rootKey, string path, string key, object value)
    {
        using var registryKey = rootKey.CreateSubKey(path);
        try
        {
            registryKey?.SetValue(key, value);
        }
        catch (Exception exception)
        {
            Trace.TraceError($"CreateRegistryKey. Exception during creating registry path=[{path}] and key=[{key}]! Exception=[{exception.Message}].");
        }
    }
    
    public static bool ReadBoolean(this RegistryKey? rootKey, string path, string key)
    {
        // Empty, null or unparsable text fails TryParse and gives false; "True" in any letter case
        // gives true.
        return bool.TryParse(Read(rootKey, path, key), out var result) & result;
    }
}
