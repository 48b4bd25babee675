namespace ZalreRia.SharedComponents.DisplayAreaHandling
{
    public class ScreenChangedEventArgs : System.EventArgs
    {
        public ScreenChangedEventArgs(IScreen screen)
        {
            Screen = screen;
        }

        public IScreen Screen { get; private set; }
    }
}
