/*
 * Sets the process-wide default culture, or UI culture, by writing a private static field of
 * CultureInfo through reflection. Each method tries two field names in turn and returns whether
 * either write succeeded. Every exception is caught, so a failure shows up only as false.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace ZalreRia.EyeAssist.Bootstrapper.Utils
{
    public class ThreadUtils
    {
        /// <summary>
        /// Returns true as soon as either field write succeeds.
        /// </summary>
        public static bool SetDefaultThreadCulture(CultureInfo culture)
        {
            bool success = false;
            Type cultureType = typeof(CultureInfo);
            try
            {
                // InvokeMember throws when no static non-public field has this name; the empty
                // catch leaves success false so the second name is tried.
                cultureType.InvokeMember(
                    "m_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });
                success = true;
            }
            catch
            { }

            // The second name is tried only when the first write failed.
            if (!success)
            {
                try
                {
                    cultureType.InvokeMember(
                        "s_userDefaultCulture",
                        BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                        null,
                        culture,
                        new object[] { culture });
                    success = true;
                }
                catch
                { }
            }
            return success;
        }

        public static bool SetDefaultThreadUiCulture(CultureInfo culture)
        {
            bool success = false;
            Type cultureType = typeof(CultureInfo);
            try
            {
                // Same two-step sequence as above, applied to the UI culture fields.
                cultureType.InvokeMember(
                    "m_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture });
                success = true;
            }
            catch
            { }

            if (!success)
            {
                try
                {
                    cultureType.InvokeMember(
                        "s_userDefaultUICulture",
                        BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                        null,
                        culture,
                        new object[] { culture });
                    success = true;
                }
                catch
                { }
            }
            return success;
        }
    }
}
