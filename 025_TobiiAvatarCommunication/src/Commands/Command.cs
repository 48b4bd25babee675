using Newtonsoft.Json;

namespace Tobii.AvatarCommunication.Commands
{
    /// <summary>
    /// One message on a command queue, carried as JSON; the argument bytes travel as base64.
    /// </summary>
    public class Command
    {
        [JsonConstructor]
        public Command(CommandIndex index, byte[] argument = null)
        {
            Index = index;
            Argument = argument;
        }

        public CommandIndex Index { get; }

        public byte[] Argument { get; }
    }
}
