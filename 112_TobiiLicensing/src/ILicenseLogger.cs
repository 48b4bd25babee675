namespace Tobii.Licensing
{
    /// <summary>
    /// Log sink the licensing component writes to; the host program supplies it.
    /// </summary>
    public interface ILicenseLogger
    {
        void Debug(string message);

        void Info(string message);

        void Warning(string message);

        void Error(string message);
    }
}
