/*
 * Process contracts: IProcessInfo exposes read-only identity, launch directory, start arguments
 * and version data of a process, and IProcess adds an Exited event and an EnableRaisingEvents
 * switch.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    public interface IProcess : IProcessInfo
    {
        event EventHandler Exited;
        bool EnableRaisingEvents { get; set; }
    }

    public interface IProcessInfo
    {
        int Id { get; }
        string Name { get; }
        string CurrentDirectory { get; }
        string StartArguments { get; }
        ProcessVersionToken FileVersion { get; }
        ProcessVersionToken ProductVersion { get; }
        bool HasVersionInfo { get; }
    }
}
