/*
 * Builds localized window titles from one resource manager taken at type initialization. Each
 * property looks up its translations on every read. The full name is the company name, a space and
 * the application name. With Company.Name as X and the app name as Y, the recorder title reads "X
 * Y", and the settings title reads "X Y" followed by a space and the Settings.Title text.
 */
using Tobii.GazeViewer.Common;
using ZalreRia.SharedComponents.Localization;

namespace Tobii.GazeViewer.BlendViews.Blend
{
    public static class WindowTitles
    {
        /// <summary>
        /// Read once from the wrapper's singleton and shared by every property.
        /// </summary>
        private static readonly LocalizedResourceManager LocalizedResourceManager = LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager;

        public static string LicensingWindowTitle
        {
            get
            {
                return ApplicationName;
            }
        }

        public static string RecorderWindowTitle
        {
            get
            {
                return ApplicationFullName;
            }
        }

        public static string SettingsWindowTitle
        {
            get
            {
                return ApplicationFullName + " " + LocalizedResourceManager.GetTranslation("Settings.Title");
            }
        }

        public static string TipsWindowTitle
        {
            get
            {
                return ApplicationFullName;
            }
        }

        public static string VisualizationWindowTitle
        {
            get
            {
                return ApplicationFullName;
            }
        }

        private static string ApplicationName
        {
            get
            {
                return LocalizedResourceManager.GetTranslation("Application.GazeViewer.Name");
            }
        }

        private static string ApplicationFullName
        {
            get
            {
                return LocalizedResourceManager.GetTranslation("Company.Name") + " " + ApplicationName;
            }
        }
    }
}
