namespace Tobii.EyeX.Diagnostics.Logging
{
    /// <summary>
    /// The IDataCollector interface defines the requirements for classes implementing own data collection algorithms.
    /// </summary>
    public interface IDataCollector
    {
        /// <summary>
        /// Gets the allias of the category to which this class belongs.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        string Category { get; }

        /// <summary>
        /// Harvests the diagnostic data from the selected data source.
        /// </summary>
        /// <param name="outputFolder">The output folder.  Typically, diagnostic data is saved to a root folder.  This parameter should indicate where new files should be saved.</param>
        /// <param name="logger">
        /// Reporting instance for fetching data. These transporting data back to the GUI.
        /// </param>
        void Harvest(string outputFolder, DataCollectorReporter logger);

        /// <summary>
        /// Harvests the diagnostic data from the selected data source.
        /// </summary>
        /// <param name="outputFolder">The output folder.  Typically, diagnostic data is saved to a root folder.  This parameter should indicate where new files should be saved.</param>
        void Harvest(string outputFolder);
    }
}
