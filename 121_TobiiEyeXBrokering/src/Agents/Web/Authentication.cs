namespace Tobii.EyeX.Brokering.Agents.Web
{
    /// <summary>
    /// Where a web page stands with the user: its status, whether that decision is to be kept, and a message for
    /// the user.
    /// </summary>
    public class Authentication
    {
        public Authentication(AuthenticationStatus status, bool persist, string message)
        {
            Status = status;
            Persist = persist;
            Message = message;
        }

        public AuthenticationStatus Status { get; private set; }

        public bool Persist { get; private set; }

        public string Message { get; private set; }
    }
}
