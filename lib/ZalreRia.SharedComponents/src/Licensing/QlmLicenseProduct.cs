namespace ZalreRia.SharedComponents.Licensing
{
    /// <summary>
    /// The licensed products; the value is the product id the licence library knows them by.
    /// </summary>
    public enum QlmLicenseProduct
    {
        TobiiGazeViewer = 1,
        GazeViewerApp = 2,
        WindowsControl = 3
    }
}
