using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// What the interaction library asks of the environment besides initializing it.
    /// </summary>
    public partial class Environment
    {
        /// <summary>
        /// Whether the client library is initialized in this process (by any environment).
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                int initialized;
                Interop.EyeX.IsEyeXInitialized(out initialized).Validate();
                return initialized != 0;
            }
        }
    }
}
