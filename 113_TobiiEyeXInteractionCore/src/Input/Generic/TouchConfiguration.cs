using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    /// <summary>
    /// Pans by an injected touch drag that starts at StartPoint (set to the window centre when
    /// the runner is created).
    /// </summary>
    public class TouchConfiguration : PanMethod
    {
        public Vector2 StartPoint { get; set; }
    }
}
