using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("018_TobiiGazeSelectionStartup.Tests")]
