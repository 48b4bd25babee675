using System;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    /// Used as event arguments to configuration flows notify of completion
    /// </summary>
    public class ConfigurationResultEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationResultEventArgs"/> class.
        /// </summary>
        /// <param name="result">Configuration result</param>
        public ConfigurationResultEventArgs(Contract.ConfigurationResult result)
        {
            // Carries only the result value; it cannot be changed after construction.
            ConfigurationResult = result;
        }

        /// <summary>
        /// Gets configuration flow result. Success, Cancel, Failed etc.
        /// </summary>
        public Contract.ConfigurationResult ConfigurationResult { get; private set; }
    }
}
