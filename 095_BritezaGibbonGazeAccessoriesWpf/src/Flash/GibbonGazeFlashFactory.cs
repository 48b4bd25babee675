/*
 * Chooses the flash implementation from the Windows camera privacy settings. The hardware flash is
 * built only when both the webcam consent value and its NonPackaged value under HKCU read "Allow";
 * otherwise the no-op flash is used.
 */
using Microsoft.Win32;

namespace Briteza.GibbonGazeAccessories.Wpf.Flash
{
    class GibbonGazeFlashFactory : IGibbonGazeFlashFactory
    {
        /// <summary>
        /// Reads from the 32-bit registry view. A missing key or value gives default(T), which is
        /// null for string and so never equals "Allow".
        /// </summary>
        private static T GetRegistryKeyValue<T>(RegistryHive registry, string subkey, string valueName)
        {
            using (var localKey = RegistryKey.OpenBaseKey(registry, RegistryView.Registry32).OpenSubKey(subkey))
            {
                if (localKey != null && localKey.GetValue(valueName) != null)
                {
                    return (T)localKey.GetValue(valueName);
                }
            }

            return default(T);
        }

        private static bool IsCameraAccessAllowed()
        {
            return GetRegistryKeyValue<string>(
                    RegistryHive.CurrentUser,
                    "Software\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\webcam",
                    "Value")
                == "Allow" &&
                   GetRegistryKeyValue<string>(
                    RegistryHive.CurrentUser,
                    "Software\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\webcam\\NonPackaged",
                    "Value")
                == "Allow";
        }

        /// <summary>
        /// GibbonGazeFlash's constructor may throw FlashException, and that exception reaches the
        /// caller of Create.
        /// </summary>
        public IGibbonGazeFlash Create()
        {
            if (IsCameraAccessAllowed())
                return new GibbonGazeFlash();
            else
                return new DummyGibbonGazeFlash();
        }
    }
}
