namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using System;

    /// <summary>
    /// One way the application may be allowed to run without asking for a licence.
    /// </summary>
    public interface ILicensePassCondition : IDisposable
    {
        event EventHandler ConditionChanged;

        /// <summary>
        /// True when the condition holds, false when it does not, null while that is not known.
        /// </summary>
        bool? IsPass { get; }
    }
}
