/*
 * Disposable source of a user name.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;

    public interface IUserNameProvider : IDisposable
    {
        string UserName { get; }
    }
}
