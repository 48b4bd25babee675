namespace ZalreRia.EyeAssist.Common.Licensing
{
    using System;
    using SharedComponents.Licensing;
    using SharedComponents.Licensing.LicensingStrategy;

    /// <summary>
    /// The licensing strategy of an EyeAssist program: the program adds its pass conditions; the
    /// licensing window is titled and shows the icon of the program's product.
    /// </summary>
    public class EyeAssistLicensingStrategy : LicensingStrategy
    {
        public EyeAssistLicensingStrategy(string productTitle, Uri productIcon, ILicensingManager licensingManager)
            : base(productTitle, productIcon, licensingManager)
        {
        }
    }
}
