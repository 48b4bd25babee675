namespace Briteza.Bundle.Models.CommandLine
{
    /// <summary>
    /// Silent: install without the wizard and exit with the ErrorCode; Launch: start the application
    /// after a silent install; NoRollback: keep what failed steps left.
    /// </summary>
    public class CommandLineArguments
    {
        public bool Silent { get; set; }

        public bool Launch { get; set; }

        public bool NoRollback { get; set; }

        public override string ToString()
        {
            return $"{nameof(Silent)} = {Silent}\n{nameof(Launch)} = {Launch}\n{nameof(NoRollback)} = {NoRollback}";
        }
    }
}
