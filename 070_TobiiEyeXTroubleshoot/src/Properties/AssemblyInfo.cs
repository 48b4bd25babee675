using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("070_TobiiEyeXTroubleshoot.Tests")]
