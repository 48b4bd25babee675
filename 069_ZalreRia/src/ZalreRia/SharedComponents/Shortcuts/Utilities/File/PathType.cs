namespace ZalreRia.SharedComponents.Shortcuts.Utilities.File
{
    public enum PathType
    {
        File,
        Directory
    }
}
