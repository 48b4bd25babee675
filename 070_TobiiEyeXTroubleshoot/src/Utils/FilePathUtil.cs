/*
 * Builds the folder under the user's local application data where troubleshooting logs are
 * written.
 */
using System;
using System.IO;

namespace Tobii.EyeX.Troubleshoot.Utils
{
	public static class FilePathUtil
	{
        public static string GetLogFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Tobii\Tobii Troubleshoot");
        }
	}
}
