using Tobii.EyeX.Common.Ioc;

// Marked like a plug-in so that only its file name keeps ConfigurableCatalog from loading it.
[assembly: ContainsExports]
