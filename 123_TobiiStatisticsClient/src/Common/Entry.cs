namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// One recorded event; Record rejects a null ID and the levels All and None.
    /// </summary>
    public class Entry
    {
        /// <summary>
        /// Timestamp
        /// </summary>
        public long Time;
        /// <summary>
        /// Name of feature
        /// </summary>
        public string ID;
        /// <summary>
        /// Additional object to transmit
        /// </summary>
        public object[] Arguments;
        /// <summary>
        /// Level of recording
        /// </summary>
        public Level Level;
    }
}
