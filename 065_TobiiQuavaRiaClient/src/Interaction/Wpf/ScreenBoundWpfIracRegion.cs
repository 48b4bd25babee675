#region

using System;
using System.Windows;
using System.Windows.Media;

#endregion

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    ///     Represents a wpf screen bound interaction region
    /// </summary>
    public class ScreenBoundWpfInteractionRegion : GenericInteractionRegion<ScreenBoundWpfInteractionRegionIdentifier>
    {
        /// <summary>
        /// Creates a ScreenBoundWpfInteractionRegion with its bounds defined by the bounds of a WPF element.
        /// </summary>
        /// <param name="owner">An WPF element whose (empty as defaukt) region property determines the screen bounds of the interaction region.</param>
        public ScreenBoundWpfInteractionRegion(UIElement owner)
            : base(new ScreenBoundWpfInteractionRegionIdentifier(owner))
        {
        }

        /// <summary>
        /// Gets the flag defining if this region has focus.
        /// </summary>
        public override bool HasFocus
        {
            // Region state is stored as attached properties on the owner, so XAML bindings and the
            // region always see the same values.
            get { return ScreenBoundInteraction.GetHasFocus(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetHasFocus(RegionIdentifier.Owner, value); }
        }

        public override bool IsActivating
        {
            get { return ScreenBoundInteraction.GetIsActivating(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetIsActivating(RegionIdentifier.Owner, value); }
        }
        
        public override bool? Enabled
        {
            get { return ScreenBoundInteraction.GetIsEnabled(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetIsEnabled(RegionIdentifier.Owner, value); }
        }

        public override TimeSpan? DwellTime
        {
            get { return ScreenBoundInteraction.GetDwellTime(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetDwellTime(RegionIdentifier.Owner, value); }
        }

        public override bool? CanActivate
        {
            get { return ScreenBoundInteraction.GetCanActivate(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetCanActivate(RegionIdentifier.Owner, value); }
        }

        public override Boolean? ModallyExclusive
        {
            get { return ScreenBoundInteraction.GetIsModallyExclusive(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetIsModallyExclusive(RegionIdentifier.Owner, value); }
        }

        public override bool? HideFeedbackIndicator
        {
            get { return ScreenBoundInteraction.GetHideFeedbackIndicator(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetHideFeedbackIndicator(RegionIdentifier.Owner, value); }
        }

        public override bool? AlwaysInteractive
        {
            get { return ScreenBoundInteraction.GetIsAlwaysInteractive(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetIsAlwaysInteractive(RegionIdentifier.Owner, value); }
        }

        public override ActivationMethod? ActivationMethod
        {
            get { return ScreenBoundInteraction.GetActivationMethod(RegionIdentifier.Owner); }
            set { ScreenBoundInteraction.SetActivationMethod(RegionIdentifier.Owner, value); }
        }

        public override Geometry BoundingGeometry
        {
            get
            {
                // When the Region property is null, the geometry is empty rather than throwing.
                return new RectangleGeometry(ScreenBoundInteraction.GetRegion(RegionIdentifier.Owner).GetValueOrDefault());
            }
        }

        public override void OnFocusEnter(IFeedbackApplicable fromRegion)
        {
            // The routed event is raised before the base handling, so WPF handlers run first.
            ScreenBoundInteraction.RaiseFocusEnter(RegionIdentifier.Owner, fromRegion);
            base.OnFocusEnter(fromRegion);
        }

        public override void OnFocusLeave(IFeedbackApplicable toRegion)
        {
            ScreenBoundInteraction.RaiseFocusLeave(RegionIdentifier.Owner, toRegion);
            base.OnFocusLeave(toRegion);
        }

        public override void OnActivate(ActivationSource source)
        {
            ScreenBoundInteraction.RaiseActivate(RegionIdentifier.Owner, source);
            base.OnActivate(source);
        }

        /// <summary>
        /// Implements ISynchronizeInvoke.InvokeRequired. Uses the WPF dispatcher thread to invoke on.
        /// </summary>
        public override bool InvokeRequired { get { return !RegionIdentifier.Owner.Dispatcher.CheckAccess(); } }

        /// <summary>
        /// Implements ISynchronizeInvoke.Invoke that is required for receiving focus events.
        /// The call is routed to the main thread in realization.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override object Invoke(Delegate method, params object[] args)
        {
            // Dispatcher.Invoke blocks the calling thread until the owner's UI thread has run the
            // delegate.
            return RegionIdentifier.Owner.Dispatcher.Invoke(method, args);
        }
    }

    /// <summary>
    ///     Represents an identifier for a WPF element with the property ScreenBoundInteraction.RegionProperty.
    /// </summary>
    public class ScreenBoundWpfInteractionRegionIdentifier : ScreenBoundInteractionRegionIdentifier
    {
        private readonly UIElement _owner;

        /// <summary>
        /// Owner is not null-checked here. ToString tolerates null, but the region members do not.
        /// </summary>
        public ScreenBoundWpfInteractionRegionIdentifier(UIElement owner)
        {
            _owner = owner;
        }

        public UIElement Owner { get { return _owner; } }

        public override Rect? Region
        {
            get { return ScreenBoundInteraction.GetRegion(Owner); }
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "ScreenBoundWpfInteractionRegionIdentifier owner = {0}", Owner != null ? Owner.ToString() : "NULL");
        }

        public override bool Equals(InteractionRegionIdentifier other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var otherWpfId = other as ScreenBoundWpfInteractionRegionIdentifier;
            if (otherWpfId != null)
            {
                // If both are attached to the same element then they must be equal (otherwise changes to the TecClient.InputInteractor.RegionProperty on the element would not be reflected in the EyeX-bound interaction region.)
                if (ReferenceEquals(_owner, otherWpfId._owner))
                {
                    return true;
                }
            }

            // If the owners differ, equality falls back to the base comparison.
            return base.Equals(other);
        }
    }
}
