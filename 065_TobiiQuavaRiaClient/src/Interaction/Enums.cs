namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// What activated a region: the server's eye control, or an interactor of the application itself.
    /// </summary>
    public enum ActivationSource
    {
        EyeControl,
        Interactor
    }

    /// <summary>
    /// Whether a region is given in screen coordinates or belongs to a window.
    /// </summary>
    public enum RegionBindingType
    {
        ScreenBound,
        WindowBound
    }
}
