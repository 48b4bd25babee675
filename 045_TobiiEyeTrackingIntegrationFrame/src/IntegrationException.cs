/*
 * An exception carrying a Result value, which is fixed when the exception is constructed.
 */
namespace  Tobii.EyeTracking.Integration.Framework
{
    public class IntegrationException : System.Exception
    {
        public IntegrationException( Result result)
        {
            Result = result;
        }

        public Result Result
        {
            get;
            // Private setter, so only code inside this class can assign Result.
            private set;
        }
    }
}
