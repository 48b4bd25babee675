using System.Runtime.CompilerServices;

// The composition roots (the streaming API and the interaction app) build the domain's internal
// streams and factories.
[assembly: InternalsVisibleTo("Tobii.Experience.Streaming.Api")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Core")]
[assembly: InternalsVisibleTo("029_TobiiExperienceStreamingApi.Tests")]
[assembly: InternalsVisibleTo("Tobii.Experience.Streaming.DeviceAdapter")]
[assembly: InternalsVisibleTo("Tobii.Experience.Streaming.WindowsAdapter")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Modules.Presence")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Modules")]
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Modules.ScreenTime")]
