using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    /// <summary>
    /// A behaviour driven by the input engine; the behaviour manager forwards input to it and
    /// disposes it.
    /// </summary>
    public interface IBehaviour : IInputTarget, IDisposable
    {
    }
}
