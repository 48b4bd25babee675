namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    /// <summary>
    /// Holds while a Windows Control trial licence is active on this computer (see
    /// <see cref="WindowsControlTrialLicense"/>); decided when made.
    /// </summary>
    public class WindowsControlTrialPassCondition : PassConditionBase
    {
        public WindowsControlTrialPassCondition()
        {
            SetIsPass(WindowsControlTrialLicense.IsTrialActive);
        }
    }
}
