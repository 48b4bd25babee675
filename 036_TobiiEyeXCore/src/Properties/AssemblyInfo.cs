using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("036_TobiiEyeXCore.Tests")]
