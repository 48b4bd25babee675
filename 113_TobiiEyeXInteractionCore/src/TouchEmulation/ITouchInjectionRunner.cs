using System;

namespace Tobii.EyeX.Interaction.Core.TouchEmulation
{
    /// <summary>
    /// Owns the process's touch injection; disposing it ends that use.
    /// </summary>
    public interface ITouchInjectionRunner : IDisposable
    {
    }
}
