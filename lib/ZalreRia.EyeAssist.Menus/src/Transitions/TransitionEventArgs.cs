namespace ZalreRia.EyeAssist.Menus.Transitions
{
    using System;

    /// <summary>
    /// A change of page: from <see cref="Source"/> (null when the menu was shown) to <see cref="Target"/>,
    /// with the direction it took (null for a change by page name) and the data handed to the new page.
    /// </summary>
    public class TransitionEventArgs : EventArgs
    {
        public TransitionEventArgs(string source, string target, TransitionDirection? direction, object data)
        {
            Source = source;
            Target = target;
            Direction = direction;
            Data = data;
        }

        public string Source { get; private set; }

        public string Target { get; private set; }

        public TransitionDirection? Direction { get; private set; }

        public object Data { get; private set; }
    }
}
