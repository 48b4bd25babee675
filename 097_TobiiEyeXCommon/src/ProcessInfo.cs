/*
 * Holds a fixed snapshot of a process's details and hands creation and enumeration to one static
 * factory. Values are set only through the constructor, and the static Create and
 * GetRunningProcesses methods all forward to the same factory instance.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace Tobii.EyeX.Common
{
    public class ProcessInfo
    {
        /// <summary>
        /// The version arrays are stored as the given references, so a caller that changes them
        /// afterwards also changes this object.
        /// </summary>
        public ProcessInfo(int id, string name, string currentDirectory, int[] fileVersion, int[] productVersion,
                           string startArguments, string executable, ProcessImageType processImageType)
        {
            this.Id = id;
            this.CurrentDirectory = currentDirectory;
            this.Name = name;
            this.FileVersion = fileVersion;
            this.ProductVersion = productVersion;
            this.StartArguments = startArguments;
            this.Executable = executable;
            this.ProcessImageType = processImageType;
        }

        public int Id { get; private set; }

        public string CurrentDirectory { get; private set; }

        public string Name { get; private set; }

        public string Executable { get; private set; }

        public ProcessImageType ProcessImageType { get; private set; }

        public int[] FileVersion { get; private set; }

        public int[] ProductVersion { get; private set; }

        public string StartArguments { get; private set; }

        /// <summary>
        /// True when at least one of the two version arrays is present; an empty array still counts
        /// as present.
        /// </summary>
        public bool HasVersionInfo()
        {
            return FileVersion != null || ProductVersion != null;
        }

        public override string ToString()
        {
            // For example, a Name of "explorer" with Id 1234 gives "explorer (id: 1234)".
            return string.Format("{0} (id: {1})", Name, Id);
        }

        private static readonly ProcessInfoFactory Factory = new ProcessInfoFactory();

        public static ProcessInfo Create(int processId)
        {
            return Factory.CreateProcessInfo(processId);
        }

        public static ProcessInfo Create(Process process)
        {
            return Factory.CreateProcessInfo(process);
        }

        public static IEnumerable<ProcessInfo> GetRunningProcesses()
        {
            return Factory.GetRunningProcesses();
        }
    }
}
