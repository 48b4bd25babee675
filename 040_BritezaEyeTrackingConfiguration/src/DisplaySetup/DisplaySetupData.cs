#region Imports

using Briteza.Common.Models.Displays;
using Briteza.EyeTracking.Core.Utils.Extensions;

#endregion

namespace Briteza.EyeTracking.Configuration.DisplaySetup
{
    /// <summary>
    /// Defines a simple way to carry display setup data.
    /// </summary>
    public class DisplaySetupData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the display the eye tracker is working with.
        /// </summary>
        /// <value>The display.</value>
        public Display Display { get; set; }

        /// <summary>
        /// Gets a or sets serial number of the eye tracker this data applies to.
        /// </summary>
        /// <value>The serial number of the eye tracker.</value>
        public string EyeTrackerSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the eye tracker offset from the user's main monitor.
        /// </summary>
        /// <value>The offset.</value>
        public Offset Offset { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Serializes the whole object, including the nested Display, through ToJson.
            // StreamEngineDisplaySetup uses this text in its log messages.
            return this.ToJson();
        }
        #endregion Methods
    }
}
