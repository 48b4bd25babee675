using System.Runtime.CompilerServices;

// The interaction app builds the feature API with its own services (CoreInstaller).
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Core")]
[assembly: InternalsVisibleTo("029_TobiiExperienceStreamingApi.Tests")]
[assembly: InternalsVisibleTo("134_Tobii.Tests")]
