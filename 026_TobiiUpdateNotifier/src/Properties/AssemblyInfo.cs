using System.Runtime.CompilerServices;

// The update flow's search and state loading are internal; its tests call them as the program does.
[assembly: InternalsVisibleTo("026_TobiiUpdateNotifier.Tests")]
