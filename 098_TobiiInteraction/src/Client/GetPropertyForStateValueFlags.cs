using System;

namespace Tobii.Interaction.Client
{
    /// <summary>
    /// How the native client finds the property of a state value inside a state bag: only read an existing
    /// one, or create the path's property (and the bags on the way) when it is missing.
    /// </summary>
    [CLSCompliant(true)]
    [Flags]
    public enum GetPropertyForStateValueFlags
    {
        Read = 0,
        CreateIfNecessary = 1
    }
}
