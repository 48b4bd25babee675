namespace ZalreRia.SharedComponents.Shortcuts.Utilities.File
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Describes a file or .lnk shortcut. For shortcuts, icon, arguments and target are read from
    /// the link when it is constructed.
    /// </summary>
    public class FileInformation : IFileInformation
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInformation"/> class.
        /// </summary>
        /// <param name="path">Target file path</param>
        public FileInformation(string path)
        {
            this.Path = path;
            this.Name = System.IO.Path.GetFileNameWithoutExtension(this.Path);
            this.Extension = System.IO.Path.GetExtension(this.Path);

            // If it doesn't exist, the app/shortcut has probably been uninstalled
            if (System.IO.File.Exists(this.Path))
            {
                // Version stays null for files that are gone, and ToString then omits it.
                this.Version = FileVersionInfo.GetVersionInfo(this.Path).FileVersion;
            }
            
            // IsShortcut depends only on Extension, which must be set before this point.
            if (this.IsShortcut)
            {
                var iconPath = FileUtils.GetIconPathFromShortcut(this.Path);
                if (!string.IsNullOrWhiteSpace(iconPath))
                {
                    this.IconPath = iconPath;
                }

                var arguments = FileUtils.GetArgumentsFromShortcut(this.Path);
                if (!string.IsNullOrWhiteSpace(arguments))
                {
                    this.Arguments = arguments;
                }

                var targetPath = FileUtils.GetTargetPathFromShortcut(this.Path);
                // GetValidPath returns null when the target cannot be found, so TargetPath can be
                // null even for a shortcut.
                this.TargetPath = FileUtils.GetValidPath(targetPath);
            }
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Path { get; set; }

        public string IconPath { get; set; }

        public string TargetPath { get; set; }

        public string Extension { get; set; }

        public string Arguments { get; set; }

        public string Version { get; set; }

        public bool IsShortcut
        {
            // Only a .lnk extension, compared case-insensitively, marks a shortcut.
            get { return !string.IsNullOrWhiteSpace(this.Extension) && this.Extension.Equals(".lnk", StringComparison.OrdinalIgnoreCase); }
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return this.Name + (!string.IsNullOrWhiteSpace(this.Version) ? ", " + this.Version : System.String.Empty);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            
            return this.Equals((IFileInformation)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Uses the same fields as Equals, Path in the full, case-insensitive form IsSamePath compares. TargetPath
            // and Extension take part in neither.
            return (this.Name != null ? this.Name.GetHashCode() : 0) + 
                   (!string.IsNullOrWhiteSpace(this.Path) ? StringComparer.OrdinalIgnoreCase.GetHashCode(System.IO.Path.GetFullPath(this.Path)) : 0) + 
                   (this.IconPath != null ? this.IconPath.GetHashCode() : 0) + 
                   (this.Arguments != null ? this.Arguments.GetHashCode() : 0) +
                   (this.Version != null ? this.Version.GetHashCode() : 0);
        }
        
        protected bool Equals(IFileInformation other)
        {
            // Path is compared as a full path, so relative and absolute forms of the same file are
            // equal.
            return string.Equals(Name, other.Name) && 
                   FileUtils.IsSamePath(Path, other.Path) && 
                   string.Equals(IconPath, other.IconPath) && 
                   string.Equals(Arguments, other.Arguments) &&
                   string.Equals(Version, other.Version);
        }
        #endregion
    }
}
