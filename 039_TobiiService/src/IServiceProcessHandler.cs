namespace Tobii.Service
{
    /// <summary>
    /// Service check for process handlers
    /// </summary>
    internal interface IServiceProcessHandler
    {
        /// <summary>
        /// Returns true for running services
        /// </summary>
        bool Running { get; }
    }
}
