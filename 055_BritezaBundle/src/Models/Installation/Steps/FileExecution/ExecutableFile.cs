/*
 * Holds the settings for one executable that an installation step runs: a file-name search
 * pattern, the resolved path, arguments, whether a failure aborts, and how long to wait. Waiting
 * is on by default with a 10000 ms limit.
 */
namespace Briteza.Bundle.Models.Installation.Steps.FileExecution
{
    public class ExecutableFile
    {
        public string FileNameSearchPattern { get; set; }
        public string FilePath { get; set; }
        public string Arguments { get; set; }
        public bool AbortOnFailure { get; set; } = true;
        public bool WaitForExit { get; set; } = true;
        /// <summary>
        /// Milliseconds. ExeRunner passes it straight to Process.WaitForExit.
        /// </summary>
        public int WaitForExitTimeout { get; set; } = 10000;

        public ExecutableFile() { }

        /// <summary>
        /// Copies all six properties from the source. A null source throws NullReferenceException.
        /// </summary>
        public ExecutableFile(ExecutableFile executableFile)
        {
            FileNameSearchPattern = executableFile.FileNameSearchPattern;
            FilePath = executableFile.FilePath;
            Arguments = executableFile.Arguments;
            AbortOnFailure = executableFile.AbortOnFailure;
            WaitForExit = executableFile.WaitForExit;
            WaitForExitTimeout = executableFile.WaitForExitTimeout;
        }

        public override string ToString()
        {
            // Used for logging. AbortOnFailure is not included in the output.
            return string.Format("{0} = {1}, {2} = {3}, {4} = {5}, {6} = {7}, {8} = {9}", 
                "FileNameSearchPattern", FileNameSearchPattern,
                "FilePath", FilePath,
                "Arguments", Arguments,
                "WaitForExit", WaitForExit,
                "WaitForExitTimeout", WaitForExitTimeout);
        }
    }
}
