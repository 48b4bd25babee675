/*
 * Contract for watching one file's availability and change notifications, released through
 * Dispose.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System;

    public interface IFileWatcher : IDisposable
    {
        void Init();

        event EventHandler Changed;

        bool Available { get; }
    }
}
