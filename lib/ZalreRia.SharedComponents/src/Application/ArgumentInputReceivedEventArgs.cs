namespace ZalreRia.SharedComponents.Application
{
    using System.Collections.Generic;

    public class ArgumentInputReceivedEventArgs : System.EventArgs
    {
        public ArgumentInputReceivedEventArgs(IEnumerable<string> arguments)
        {
            Arguments = arguments;
        }

        public IEnumerable<string> Arguments { get; private set; }
    }
}
