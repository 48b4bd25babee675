using System.Runtime.CompilerServices;

// The streaming API builds the actions' internal factories.
[assembly: InternalsVisibleTo("Tobii.Experience.Streaming.Api")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Core")]
