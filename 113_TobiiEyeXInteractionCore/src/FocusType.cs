namespace Tobii.EyeX.Interaction.Core
{
    /// <summary>
    /// Why an interactor is highlighted; the highlight view draws each kind its own way.
    /// </summary>
    public enum FocusType
    {
        NoFocus,
        None = NoFocus,
        Focus,
        Tentative,
        Activatable,
        ActivationFocus,
        Activation,
        LookAndFreeze,
        RegionSnapping,
        Popup,
        Akira
    }
}
