using System.Collections.Generic;

namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Asks the shell to enter a flow state by its id.
    /// </summary>
    public class SetStateMessage
    {
        public SetStateMessage(string stateId, params KeyValuePair<string, object>[] args)
        {
            StateId = stateId;
            Args = args;
        }

        public string StateId { get; }

        public KeyValuePair<string, object>[] Args { get; }
    }
}
