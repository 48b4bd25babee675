namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using System.Linq;

    /// <summary>
    /// Holds when all its conditions hold; fails when any of them fails; otherwise unknown.
    /// Disposing it disposes its conditions.
    /// </summary>
    public class CompositePassCondition : PassConditionBase
    {
        private readonly ILicensePassCondition[] _conditions;

        public CompositePassCondition(params ILicensePassCondition[] conditions)
        {
            _conditions = conditions;
            foreach (var condition in _conditions)
            {
                condition.ConditionChanged += OnConditionChanged;
            }

            Update();
        }

        protected override void Dispose(bool disposeManaged)
        {
            foreach (var condition in _conditions)
            {
                condition.ConditionChanged -= OnConditionChanged;
                condition.Dispose();
            }
        }

        private void OnConditionChanged(object sender, System.EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            if (_conditions.Any(condition => condition.IsPass == false))
            {
                SetIsPass(false);
            }
            else if (_conditions.All(condition => condition.IsPass == true))
            {
                SetIsPass(true);
            }
            else
            {
                SetIsPass(null);
            }
        }
    }
}
