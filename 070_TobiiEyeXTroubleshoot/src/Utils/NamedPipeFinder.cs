/*
 * Lists the names of local named pipes, optionally filtered by a substring, by enumerating the
 * pipe namespace with the Win32 file search functions, and returns them sorted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Troubleshoot.Utils
{
    public static class NamedPipeFinder
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// Managed mirror of the native find data record. Field order, field types and the fixed
        /// 260- and 14-character buffers must match the native layout, and CharSet.Auto keeps the
        /// struct consistent with the imported search functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct WIN32_FIND_DATA
        {
            public readonly uint dwFileAttributes;
            public readonly System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public readonly uint nFileSizeHigh;
            public readonly uint nFileSizeLow;  
            public readonly uint dwReserved0;
            public readonly uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public readonly string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public readonly string cAlternateFileName;
        }

        public static List<string> ListNamedPipes(string includedSubstring = "")
        {
            var namedPipes = new List<string>();

            WIN32_FIND_DATA findData;

            // The pattern wraps the substring in wildcards: "abc" gives \\.\pipe\*abc*, and the
            // default empty string matches every pipe.
            IntPtr findHandle = FindFirstFile(string.Format(CultureInfo.InvariantCulture, @"\\.\pipe\*{0}*", includedSubstring), out findData);

            // FindFirstFile puts the first match in its out record, so that match is added before
            // FindNextFile continues with the rest. Empty names are skipped.
            if (!string.IsNullOrEmpty(findData.cFileName))
            {
                namedPipes.Add(findData.cFileName);
            }

            while (FindNextFile(findHandle, out findData))
            {
                if (!string.IsNullOrEmpty(findData.cFileName))
                {
                    namedPipes.Add(findData.cFileName);
                }
            }

            // The search handle is closed once FindNextFile reports no more entries.
            FindClose(findHandle);

            namedPipes.Sort();

            return namedPipes;
        }
    }
}
