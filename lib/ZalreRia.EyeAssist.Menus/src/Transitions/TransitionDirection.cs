namespace ZalreRia.EyeAssist.Menus.Transitions
{
    /// <summary>
    /// Which way to leave the current page: Next (and In, into the page that follows) goes forward along a
    /// transition added from the page; Previous goes back along a transition added back from it.
    /// </summary>
    public enum TransitionDirection
    {
        Next,
        Previous,
        In
    }
}
