namespace ZalreRia.EyeAssist.Menus.Transitions
{
    /// <summary>
    /// A way from one page to another: forward (IsBackward false) or back.
    /// </summary>
    public class Transition
    {
        public Transition(string source, string target, bool isBackward)
        {
            Source = source;
            Target = target;
            IsBackward = isBackward;
        }

        public string Source { get; private set; }

        public string Target { get; private set; }

        public bool IsBackward { get; private set; }

        public bool Leads(TransitionDirection direction)
        {
            return IsBackward == (direction == TransitionDirection.Previous);
        }
    }
}
