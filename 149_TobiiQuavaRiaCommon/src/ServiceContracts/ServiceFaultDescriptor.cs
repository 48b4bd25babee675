using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.ServiceContracts
{
    /// <summary>
    /// Model a fault including a message and fault code.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class ServiceFaultDescriptor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message, must not be null or empty.</param>
        /// <param name="fault">The fault code.</param>
        /// <exception cref="ArgumentNullException">If message is null or empty.</exception>
        public ServiceFaultDescriptor(string message, ServiceFault fault)
        {
            // Empty is rejected as well, though ArgumentNullException is thrown for both cases.
            if(string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            Message = message;
            // The fault code is not validated.
            Fault = fault;
        }

        /// <summary>
        /// The fault message.
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        /// <summary>
        /// The fault code.
        /// </summary>
        [DataMember]
        public ServiceFault Fault { get; private set; }
    }
}
