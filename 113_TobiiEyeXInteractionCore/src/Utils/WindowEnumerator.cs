/*
 * Lazily enumerates the child windows of a parent through FindWindowEx, optionally filtered by
 * window title and by class-name prefixes. Class names come from GetClassName and are cached per
 * window handle in a process-wide dictionary shared under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Caliburn.Micro;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public static class WindowEnumerator
    {
        private const int MaxClassNameLength = 256;
        private const int MaxWindowsToSearch = 1000; // Protects us from infinite loops
        private static readonly User32Facade User32 = IoC.Get<User32Facade>();
        private static readonly object CacheLock = new object();
        private static readonly IDictionary<IntPtr, string> WindowClassNameCache = new Dictionary<IntPtr, string>();

        public static IEnumerable<IntPtr> EnumerateWindows(IntPtr parent, string classNamePrefix = null)
        {
            return EnumerateWindows(parent, new[] { classNamePrefix });
        }

        public static IEnumerable<IntPtr> EnumerateWindows(IntPtr parent, string[] classNamePrefixes, string titleFilter = null)
        {
            uint windowsSearched = 0;
            IntPtr windowHandle = IntPtr.Zero;

            var builder = new StringBuilder(MaxClassNameLength);
            // Null entries are dropped; when none remain, every window found is yielded without
            // reading its class name.
            var prefixes =
                (classNamePrefixes ?? new String[0]).Where(f => f != null)
                    .ToArray();
            var prefixesCount = prefixes.Length;

            // Passing the previous handle continues the search after it, and a zero result ends
            // it; the counter stops the loop after 1000 calls. Work happens only as the caller
            // iterates.
            while (windowsSearched++ < MaxWindowsToSearch
                   && (windowHandle = User32.FindWindowEx(parent, windowHandle, null, titleFilter)) != IntPtr.Zero)
            {
                if (prefixesCount == 0)
                {
                    yield return windowHandle;
                    continue;
                }

                string windowClassName = GetWindowClassName(windowHandle, builder);
                // A window is yielded once if any prefix matches the start of its class name; an
                // empty prefix matches every window.
                if (windowClassName != null && prefixes.Any(windowClassName.StartsWith))
                {
                    yield return windowHandle;
                }
            }
        }

        private static string GetWindowClassName(IntPtr windowHandle, StringBuilder builder)
        {
            lock (CacheLock)
            {
                if (WindowClassNameCache.ContainsKey(windowHandle))
                {
                    return WindowClassNameCache[windowHandle];
                }
            }

            // The builder is shared across one enumeration and must be cleared; the Win32 call
            // runs outside the lock.
            builder.Clear();
            if (User32.GetClassName(windowHandle, builder, MaxClassNameLength) != 0)
            {
                string windowClassName = builder.ToString();

                lock (CacheLock)
                {
                    // The check is repeated because another thread may have cached the handle in
                    // the meantime, and Dictionary.Add throws on a duplicate key.
                    if (!WindowClassNameCache.ContainsKey(windowHandle))
                    {
                        WindowClassNameCache.Add(windowHandle, windowClassName);
                    }
                }

                return windowClassName;
            }
            // Failed lookups are not cached, so they are tried again on the next call, and the
            // caller treats them as non-matching.
            return null;
        }
    }
}
