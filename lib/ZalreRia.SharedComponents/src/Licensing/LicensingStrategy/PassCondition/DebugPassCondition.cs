namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    /// <summary>
    /// The place of a developer's pass in the list of conditions. It never holds in a built
    /// program.
    /// </summary>
    public class DebugPassCondition : PassConditionBase
    {
        public DebugPassCondition()
        {
            SetIsPass(false);
        }
    }
}
