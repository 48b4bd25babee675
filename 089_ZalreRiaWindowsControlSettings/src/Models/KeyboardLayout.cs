/*
 * Plain data for one keyboard layout: its display name, its layout file path and whether it is the
 * current selection. The two-argument constructor creates it unselected.
 */
namespace ZalreRia.WindowsControl.Settings.Models
{
    public class KeyboardLayout
    {
        public KeyboardLayout(string name, string filePath)
            : this(name, filePath, false)
        {
        }

        public KeyboardLayout(string name, string filePath, bool isSelected)
        {
            Name = name;
            FilePath = filePath;
            IsSelected = isSelected;
        }

        public string Name { get; set; }

        public string FilePath { get; set; }

        public bool IsSelected { get; set; }
    }
}
