using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("094_TobiiConfiguration.Tests")]
