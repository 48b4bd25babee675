namespace Briteza.Bundle.Models.Installation.Steps.FileExecution
{
    /// <summary>
    /// Runs one kind of file and returns its exit code (0 for success).
    /// </summary>
    internal interface IFileRunner
    {
        int Run(ExecutableFile executableFile);
    }
}
