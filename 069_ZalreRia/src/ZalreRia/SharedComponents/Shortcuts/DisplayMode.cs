namespace ZalreRia.SharedComponents.Shortcuts
{
    /// <summary>
    /// Where a shortcut is offered: in general, or only with the applications it lists.
    /// </summary>
    public enum DisplayMode
    {
        Normal,
        General,
        AppSpecific
    }
}
