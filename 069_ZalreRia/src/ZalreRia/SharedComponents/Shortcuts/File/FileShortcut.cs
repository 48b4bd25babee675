/*
 * A shortcut tied to a single file. Its equality rests on the inherited Id and on the file: two
 * instances are equal only when their Ids match and their File values are equal. One Id paired
 * with a different file therefore counts as a different shortcut in list lookups such as Contains.
 */
using System;

using ZalreRia.SharedComponents.Shortcuts.Utilities.File;

namespace ZalreRia.SharedComponents.Shortcuts.File
{
    public class FileShortcut : Shortcut
    {
        public FileShortcut()
        {
        }

        public FileShortcut(IFileInformation file)
        {
            File = file;
        }

        public IFileInformation File { get; set; }

        public static bool operator ==(FileShortcut left, FileShortcut right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileShortcut left, FileShortcut right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(IShortcut other)
        {
            var otherFileShortcut = other as FileShortcut;
            if (otherFileShortcut == null)
            {
                return false;
            }

            return Id.Equals(otherFileShortcut.Id) && Equals(File, otherFileShortcut.File);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((IShortcut)obj);
        }

        public override int GetHashCode()
        {
            // Adds the file's hash to the Id hash, using 0 when File is null, so instances that
            // compare equal also hash alike.
            return Id.GetHashCode() + (File != null ? File.GetHashCode() : 0);
        }
    }
}
