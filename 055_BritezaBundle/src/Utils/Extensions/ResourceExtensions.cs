/*
 * Looks up a localized message keyed "ErrorCode.<name>" in the running WPF application's resources
 * and fills its placeholders from args, returning null when there is no application or no such
 * resource.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Briteza.Bundle.Models;

namespace Briteza.Bundle.Utils.Extensions;

public static class ResourceExtensions
{
    public static string? TryFindErrorMessage(this ErrorCode errorCode, IEnumerable<string>? args)
    {
        var errorMessage = Application.Current?.TryFindResource($"ErrorCode.{errorCode}")?.ToString();
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return null;
        }

        return string.Format(CultureInfo.InvariantCulture, errorMessage, args?.ToArray() ?? []);
    }
}
