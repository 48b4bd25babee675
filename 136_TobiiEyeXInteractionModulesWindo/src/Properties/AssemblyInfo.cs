using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("136_TobiiEyeXInteractionModulesWindo.Tests")]
