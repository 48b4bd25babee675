namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using System;
    using Extensions;
    using Utilities;

    /// <summary>
    /// Holds a condition's state and raises ConditionChanged when it changes.
    /// </summary>
    public abstract class PassConditionBase : DisposableBase, ILicensePassCondition
    {
        private bool? _isPass;

        public event EventHandler ConditionChanged;

        public bool? IsPass
        {
            get { return _isPass; }
        }

        protected void SetIsPass(bool? isPass)
        {
            if (_isPass == isPass)
            {
                return;
            }

            _isPass = isPass;
            ConditionChanged.Raise(this);
        }
    }
}
