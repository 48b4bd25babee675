using System;
using System.Windows.Media;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// Base of the regions: holds the identifier and the region's own interaction properties, and raises
    /// Activate when the region is activated.
    /// </summary>
    public abstract class GenericInteractionRegion<TIdentifier> : IInteractionRegion
        where TIdentifier : InteractionRegionIdentifier
    {
        protected GenericInteractionRegion(TIdentifier regionIdentifier)
        {
            RegionIdentifier = regionIdentifier;
        }

        public TIdentifier RegionIdentifier { get; private set; }

        InteractionRegionIdentifier IInteractionRegion.RegionIdentifier
        {
            get { return RegionIdentifier; }
        }

        public RegionBindingType BindingType
        {
            get { return RegionIdentifier.BindingType; }
        }

        public abstract Geometry BoundingGeometry { get; }

        public virtual bool HasFocus { get; set; }

        public virtual bool IsActivating { get; set; }

        public virtual bool? Enabled { get; set; }

        public virtual TimeSpan? DwellTime { get; set; }

        public virtual bool? CanActivate { get; set; }

        public virtual bool? ModallyExclusive { get; set; }

        public virtual bool? HideFeedbackIndicator { get; set; }

        public virtual bool? AlwaysInteractive { get; set; }

        public virtual ActivationMethod? ActivationMethod { get; set; }

        public virtual bool InvokeRequired
        {
            get { return false; }
        }

        public virtual object Invoke(Delegate method, params object[] args)
        {
            return method.DynamicInvoke(args);
        }

        public event EventHandler<ActivateEventArgs> Activate;

        public virtual void OnActivate(ActivationSource source)
        {
            var handler = Activate;
            if (handler != null)
            {
                handler(this, new ActivateEventArgs(source));
            }
        }

        public virtual void OnFocusEnter(IFeedbackApplicable fromRegion)
        {
            HasFocus = true;
        }

        public virtual void OnFocusLeave(IFeedbackApplicable toRegion)
        {
            HasFocus = false;
        }
    }
}
