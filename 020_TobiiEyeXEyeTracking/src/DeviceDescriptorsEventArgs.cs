using System;
using System.Collections.Generic;

namespace Tobii.EyeX.EyeTracking
{
    public class DeviceDescriptorsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptorsEventArgs"/> class.
        /// </summary>
        /// <param name="descriptors">The new device descriptors.</param>
        public DeviceDescriptorsEventArgs(IEnumerable<DeviceDescriptor> descriptors)
        {
            // Holds whatever sequence is passed, with no copy, so the enumerator's live set
            // arrives here and reflects any later change to it.
            DeviceDescriptors = descriptors;
        }

        /// <summary>
        /// Gets the new device descriptors.
        /// </summary>
        /// <value>
        /// The descriptors.
        /// </value>
        public IEnumerable<DeviceDescriptor> DeviceDescriptors { get; set; }
    }
}
