namespace ZalreRia.SharedComponents.Application
{
    /// <summary>
    /// An application started with RunAsSingleInstance: the first instance runs, and later
    /// instances hand their arguments to it.
    /// </summary>
    public interface ISingleInstanceApplication
    {
        /// <summary>
        /// Handles command-line arguments; <paramref name="isForwarding"/> is true for arguments
        /// forwarded from a later instance.
        /// </summary>
        void ProcessArguments(bool isForwarding, string[] args);

        /// <summary>
        /// Called on the first instance before it runs, with the dispatcher through which the
        /// arguments of later instances arrive.
        /// </summary>
        void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher);

        int Run();

        void Shutdown();
    }
}
