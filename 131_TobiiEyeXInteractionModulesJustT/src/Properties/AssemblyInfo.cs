using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("131_TobiiEyeXInteractionModulesJustT.Tests")]
