namespace Tobii.EyeX.Interaction.Core.Statistics
{
    using System.Collections.Generic;
    using System.Windows;

    using Tobii.Statistics.Client.Common;
    using Tobii.Statistics.Client.Common.Sessions;

    /// <summary>
    /// Home of functions to use when recording to EyeX-server's statistics from within EyeWin.
    /// </summary>
    [System.CLSCompliant(false)]
    public class StatisticRecorder : IStatisticRecorder
    {
        #region Properties

        public IStatistics Statistics { get; set; }

        #endregion

        #region Methods

        public void Record(string key, params object[] arguments)
        {
            // Each Rect, Point or Size is replaced by its plain double components. For example,
            // Rect(10, 20, 30, 40) becomes 10, 20, 30, 40, so the receiving side only ever sees
            // primitive values.
            List<object> augmentedArguments = ExpandKnownTypes(arguments);
            // Statistics must be assigned before the first call, or this line dereferences null.
            // Every record goes out at the fixed TobiiUsage level (the plug-in-internal level of the older client), and the caller cannot
            // choose another level.
            this.Statistics.Record(key, Level.TobiiUsage, augmentedArguments.ToArray());
        }

        /// <summary>
        /// Expands arguments to <see cref="Record"/> if they are known, such as WPF value types,
        /// to publish multiple values for a single value.
        /// </summary>
        /// <param name="arguments">The arguments to Record().</param>
        /// <returns>A list of arguments, expanded to include extra values.</returns>
        private List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            // A new list is built so the caller's params array is never modified. Argument order
            // is kept, with each expanded value taking the place of the original argument.
            List<object> newArgumentList = new List<object>();
            // A null params array makes this foreach throw. A null element inside the array fails
            // every type test and is passed through unchanged.
            foreach (var argument in arguments)
            {
                if (argument is Rect)
                {
                    this.AddRect(newArgumentList, (Rect)argument);
                }
                else if (argument is Point)
                {
                    this.AddPoint(newArgumentList, (Point)argument);
                }
                else if (argument is Size)
                {
                    this.AddSize(newArgumentList, (Size)argument);
                }
                else
                {
                    // Any other type is passed through as it is, so the statistics client has to
                    // accept it.
                    newArgumentList.Add(argument);
                }
            }

            return newArgumentList;
        }

        /// <summary>
        /// Location is written before Size, giving the fixed order X, Y, Width, Height. Consumers
        /// of the data read the four values by position.
        /// </summary>
        private void AddRect(List<object> newArgumentList, Rect rectArgument)
        {
            this.AddPoint(newArgumentList, rectArgument.Location);
            this.AddSize(newArgumentList, rectArgument.Size);
        }

        /// <summary>
        /// X is always written before Y.
        /// </summary>
        private void AddPoint(List<object> newArgumentList, Point pointArgument)
        {
            newArgumentList.Add(pointArgument.X);
            newArgumentList.Add(pointArgument.Y);
        }

        /// <summary>
        /// Width is always written before Height. An empty Size still adds its two values.
        /// </summary>
        private void AddSize(List<object> newArgumentList, Size sizeArgument)
        {
            newArgumentList.Add(sizeArgument.Width);
            newArgumentList.Add(sizeArgument.Height);
        }

        #endregion
    }
}
