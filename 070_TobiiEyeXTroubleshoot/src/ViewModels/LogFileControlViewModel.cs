/*
 * Holds the package files gathered by a scan and exposes their names and sizes for binding. The
 * first file is treated as the basic log. A second file is treated as eye data, but only when
 * exactly two files are present. The show mode decides whether files appear as attachments or as a
 * list. Eye data shows only with two files, and only in list mode or when AlwaysShowEyeData is
 * set. Every change to the files or the mode raises notifications for the dependent read-only
 * properties, and a listed file can be revealed in an explorer window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Caliburn.Micro;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class LogFileControlViewModel : PropertyChangedBase
    {
        public string ExplorerExeFileName { get; } = @"explorer.exe";
        /// <summary>
        /// In this explorer argument, {0} becomes the quoted full path, so explorer opens the
        /// folder with that file selected.
        /// </summary>
        public string ExplorerParameter { get; } = @"/select, ""{0}""";
        private ShowMode _mode;
        private bool _alwaysShowEyeData;

        public readonly List<FileInfo> PkgFileInfo = new List<FileInfo>();

        public LogFileControlViewModel(object parameter, ShowMode mode)
        {
            // A parameter that is not a string array becomes null here, so the list stays empty
            // and the not-found text shows.
            SetFileInfo(parameter as string[]);
            _mode = mode;
            // This goes through the property so that ShowEyeData is notified as well.
            AlwaysShowEyeData = mode == ShowMode.FileList;

            NotifyOfPropertyChange(() => AttachedBasicFile);
            NotifyOfPropertyChange(() => AttachedBasicFileSize);
            NotifyOfPropertyChange(() => AttachedEyeDataFile);
            NotifyOfPropertyChange(() => AttachedEyeDataFileSize);
            NotifyOfPropertyChange(() => ShowEyeData);
        }

        public void SetFileInfo(string[] files)
        {
            // The list is cleared first, so a repeated call replaces the files rather than
            // appending to them. Null or empty entries are skipped, so a later file moves forward,
            // e.g. { "", "a.zip" } makes a.zip the basic file.
            PkgFileInfo.Clear();
            if (files != null)
            {
                foreach (var file in files)
                {
                    if(!string.IsNullOrEmpty(file))
                        PkgFileInfo.Add(new FileInfo(file));
                }
            }
            NotifyOfPropertyChange(() => AttachedBasicFile);
            NotifyOfPropertyChange(() => AttachedBasicFileSize);
            NotifyOfPropertyChange(() => AttachedEyeDataFile);
            NotifyOfPropertyChange(() => AttachedEyeDataFileSize);
            NotifyOfPropertyChange(() => ShowEyeData);
        }

        public void OpenExploreWindow(string fileName)
        {
            // This matches on the end of the full path, so the first file whose path ends with the
            // given name is chosen. Nothing happens when no file matches.
            var file = PkgFileInfo.Find(s => s.FullName.EndsWith(fileName));
            if (file != null)
            {
                var strParameter = string.Format(ExplorerParameter, file.FullName);
                Process.Start(new ProcessStartInfo(ExplorerExeFileName, strParameter));
            }
        }

        public string AttachedBasicFile
        {
            get
            {
                if (PkgFileInfo.Count > 0)
                    return PkgFileInfo[0].Name;

                return Localization.LanguageResources.CustomerSupport_Body_FileNotExist;
            }
        }

        public string AttachedBasicFileSize
        {
            get
            {
                if (PkgFileInfo.Count > 0)
                    return "(" + Math.Round(PkgFileInfo[0].Length / 1024.0) + "KB)";

                return String.Empty;

            }
        }
        public string AttachedEyeDataFile
        {
            get
            {
                // This applies only with exactly two files, so three or more files leave the
                // eye-data entries empty.
                if (PkgFileInfo.Count == 2)
                    return PkgFileInfo[1].Name;

                return String.Empty;
            }
        }

        public string AttachedEyeDataFileSize
        {
            get
            {
                if (PkgFileInfo.Count == 2)
                    return "(" + Math.Round(PkgFileInfo[1].Length / 1024.0) + "KB)";

                return String.Empty;
            }
        }

        public bool ShowFilesAsAttachments => ShowMode == ShowMode.Attachments;
        public bool ShowEyeData => (AlwaysShowEyeData || ShowMode == ShowMode.FileList) && PkgFileInfo.Count == 2;

        public ShowMode ShowMode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                // Setting the mode resets AlwaysShowEyeData to match the mode, which overrides any
                // value set earlier.
                AlwaysShowEyeData = _mode == ShowMode.FileList;
                NotifyOfPropertyChange(() => ShowFilesAsAttachments);
                NotifyOfPropertyChange(() => ShowEyeData);
            }
        }

        public bool AlwaysShowEyeData
        {
            get { return _alwaysShowEyeData; }
            set
            {
                _alwaysShowEyeData = value;
                NotifyOfPropertyChange(() => ShowEyeData);
            }
        }
    }
}
