using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("039_TobiiService.Tests")]
