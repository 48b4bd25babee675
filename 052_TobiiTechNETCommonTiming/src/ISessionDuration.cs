using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Returns the duration of the current session.
/// </summary>
/// <remarks>
/// The time of creation of the first session is used as time start.
/// </remarks>
public interface ISessionDuration
{
/// <summary>
/// Returns the duration of the current session.
/// </summary>
/// <returns>The duration since the last call to the method.</returns>
TimeSpan StartNewSession();
}
}
