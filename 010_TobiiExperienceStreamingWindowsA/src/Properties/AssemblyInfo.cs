using System.Runtime.CompilerServices;

// The composition roots (the streaming API and the interaction app) build the adapter's internal
// classes.
[assembly: InternalsVisibleTo("Tobii.Experience.Streaming.Api")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Core")]
[assembly: InternalsVisibleTo("029_TobiiExperienceStreamingApi.Tests")]
