using System;
using System.Windows;
using Tobii.Interaction.Model;
using Tobii.Interaction.Wpf;
using System.Windows.Threading;
using System.Windows.Input;
using System.Globalization;

namespace Tobii.GazeSelection.FrameworkAbstraction.EyeX
{
    /// <summary>
    /// A wrapper around WpfInteractor that makes it serializable by storing the cached
    /// values of the different attached properties that affect the node.
    /// </summary>
    public class EyeAssistWpfInteractor : WpfInteractor
    {
        /// <summary>
        /// These values are read by the engine only through the cached fields below, which the
        /// change callbacks and SetIsEyeAssistRegion keep in step with the attached properties.
        /// </summary>
        public static readonly DependencyProperty IsEyeAssistRegionProperty = DependencyProperty.RegisterAttached("IsEyeAssistRegion", typeof(bool), typeof(EyeAssistWpfInteractor), new PropertyMetadata(false));
        public static readonly DependencyProperty ActivationMethodProperty = DependencyProperty.RegisterAttached("ActivationMethod", typeof(string), typeof(EyeAssistWpfInteractor), new PropertyMetadata(string.Empty, ActivationMethodChangedCallback));
        public static readonly DependencyProperty DwellTimeProperty = DependencyProperty.RegisterAttached("DwellTime", typeof(int), typeof(EyeAssistWpfInteractor), new PropertyMetadata(0, DwellTimeChangedCallback));
        public static readonly DependencyProperty IsAlwaysInteractiveProperty = DependencyProperty.RegisterAttached("IsAlwaysInteractive", typeof(bool), typeof(EyeAssistWpfInteractor), new PropertyMetadata(false, IsAlwaysInteractiveChangedCallback));

        private const string EyeAssistRegionProperty = "RegionType";
        private const string EyeAssistRegionValue = "EyeAssist";
        private const string UnknownRegionValue = "Unknown";

        /// <summary>
        /// Cached copies let snapshots be filled without reading the dependency properties; every
        /// setter invalidates the checksum so a change gets into the next snapshot.
        /// </summary>
        private bool _isEyeAssistRegionCachedValue;
        private string _activationMethodCachedValue;
        private int _dwellTimeCachedValue;
        private bool _isAlwaysInteractiveCachedValue;

        public EyeAssistWpfInteractor(FrameworkElement element, string id = null) : base(element, id)
        {
        }

        /// <summary>
        /// The IsEyeAssistRegion attached property always have to be set *before* everything else that
        /// deals with Eye Assist functionality, or the node won't be properly configured.
        /// </summary>
        private bool IsEyeAssistRegionCachedValue
        {
            get { return _isEyeAssistRegionCachedValue; }
            set
            {
                _isEyeAssistRegionCachedValue = value;
                InvalidateChecksum();
            }
        }

        /// <summary>
        /// Gets or sets the "ActivationMethod" property (cached value).
        /// </summary>
        private string ActivationMethodCachedValue
        {
            get { return _activationMethodCachedValue; }
            set
            {
                _activationMethodCachedValue = value;
                InvalidateChecksum();
            }
        }

        /// <summary>
        /// Gets or sets the "DwellTime" property (cached value).
        /// </summary>
        private int DwellTimeCachedValue
        {
            get { return _dwellTimeCachedValue; }
            set
            {
                _dwellTimeCachedValue = value;
                InvalidateChecksum();
            }
        }

        /// <summary>
        /// Gets or sets the "IsAlwaysInteractive" property (cached value).
        /// </summary>
        private bool IsAlwaysInteractiveCachedValue
        {
            get { return _isAlwaysInteractiveCachedValue; }
            set
            {
                _isAlwaysInteractiveCachedValue = value;
                InvalidateChecksum();
            }
        }

        /// <summary>
        /// Sets whether this element is an EyeAssist region or not.
        /// The IsEyeAssistRegion attached property always have to be set *before* everything else that deals with Eye Assist functionality, 
        /// or the node won't be properly configured.
        /// </summary>
        /// <param name="element">The element to set this property for.</param>
        /// <param name="value">True if this element is an EyeAssist region; false if not.</param>
        public static void SetIsEyeAssistRegion(DependencyObject element, bool value)
        {
            // The property has no change callback, so the cached value is updated here; setting
            // the property directly with SetValue would leave the cache stale.
            element.SetValue(IsEyeAssistRegionProperty, value);

            // Nothing is cached if no interactor exists yet for the element; the cast throws if
            // the element is not a FrameworkElement.
            EyeAssistWpfInteractor eyeAssistInteractor = EyeAssistWpfInteractorAgent.EyeAssistAgent.FindInteractor((FrameworkElement)element);
            if (eyeAssistInteractor != null)
            {
                eyeAssistInteractor.IsEyeAssistRegionCachedValue = value;
            }
        }

        /// <summary>
        /// Gets whether this element is an EyeAssist region.
        /// </summary>
        /// <param name="element">The element to get this property for.</param>
        /// <returns>True if this element is an EyeAssist region; false if not.</returns>
        public static bool GetIsEyeAssistRegion(DependencyObject element)
        {
            return Convert.ToBoolean(element.GetValue(IsEyeAssistRegionProperty), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets this element's activation method.
        /// </summary>
        /// <param name="element">The element to set this property for.</param>
        /// <param name="value">The method of activation to use for this element.</param>
        public static void SetActivationMethod(DependencyObject element, string value)
        {
            element.SetValue(ActivationMethodProperty, value);
        }

        /// <summary>
        /// Gets this element's method of activation.
        /// </summary>
        /// <param name="element">The element to get this property for</param>
        /// <returns>This element's current method of activation.</returns>
        public static string GetActivationMethod(DependencyObject element)
        {
            return element.GetValue(ActivationMethodProperty) as string;
        }

        /// <summary>
        /// Sets this element's dwell time, a.k.a. the amount of time a user has to gaze at it before it's activated.
        /// </summary>
        /// <param name="element">The element to set this property for.</param>
        /// <param name="value">The new dwell time in milliseconds.</param>
        public static void SetDwellTime(DependencyObject element, int value)
        {
            element.SetValue(DwellTimeProperty, value);
        }

        /// <summary>
        /// Gets this element's dwell time, a.k.a. the amount of time a user has to gaze at it before it's activated.
        /// </summary>
        /// <param name="element">The element to get this property for.</param>
        /// <returns>Amount of time in milliseconds to require dwell for this element.</returns>
        public static int GetDwellTime(DependencyObject element)
        {
            return Convert.ToInt32(element.GetValue(DwellTimeProperty), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets whether this element is interactive outside of the Key Mapper window.
        /// </summary>
        /// <param name="element">The element to set this property for.</param>
        /// <param name="value">True to make this element always interactive; false to disable its functionality outside of the Key Mapper window.</param>
        public static void SetIsAlwaysInteractive(DependencyObject element, bool value)
        {
            element.SetValue(IsAlwaysInteractiveProperty, value);
        }

        /// <summary>
        /// Gets whether this element is interactive outside of the Key Mapper window.
        /// </summary>
        /// <param name="element">The element to get this property for.</param>
        /// <returns>True if this element is always interactive; false if not.</returns>
        public static bool GetIsAlwaysInteractive(DependencyObject element)
        {
            return Convert.ToBoolean(element.GetValue(IsAlwaysInteractiveProperty), CultureInfo.InvariantCulture);
        }

        protected override void PopulateSnapshotInteractor(Interactor targetInteractor)
        {
            // The region is always written, as either EyeAssist or Unknown, so the engine never
            // sees a missing region type.
            Property regionProperty = targetInteractor.CreateProperty(EyeAssistRegionProperty);
            if (IsEyeAssistRegionCachedValue)
            {
                regionProperty.Value = EyeAssistRegionValue;
            }
            else
            {
				regionProperty.Value = UnknownRegionValue;
            }

            // The names of the dependency properties are reused as the snapshot property names, so
            // both sides use the same keys.
            targetInteractor.CreateProperty(ActivationMethodProperty.Name).Value = ActivationMethodCachedValue;
            targetInteractor.CreateProperty(DwellTimeProperty.Name).Value = DwellTimeCachedValue;
            targetInteractor.CreateProperty(IsAlwaysInteractiveProperty.Name).Value = IsAlwaysInteractiveCachedValue;

            base.PopulateSnapshotInteractor(targetInteractor);
        }

        protected override int GetAdditionalChecksumData()
        {
            // Mixes this instance's hash into the checksum, so two interactors with equal base
            // data still produce different checksums.
            return GetHashCode() * base.GetAdditionalChecksumData();
        }

        /// <summary>
        /// This callback updates the activation method cached value of an Eye Assist element when it changes.
        /// </summary>
        /// <param name="d">Dependency object whose dependency property value was changed.</param>
        /// <param name="e">Event arguments, including the new dependency property value.</param>
        private static void ActivationMethodChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cached value changes only for elements that already have an interactor; a value
            // set earlier is not copied into the cache when an interactor is created later.
            EyeAssistWpfInteractor interactor = EyeAssistWpfInteractorAgent.EyeAssistAgent.FindInteractor((FrameworkElement)d);
            if (interactor != null)
            {
                interactor.ActivationMethodCachedValue = (string)e.NewValue;
            }
        }

        /// <summary>
        /// This callback updates the dwell time cached value of an Eye Assist element when it changes.
        /// </summary>
        /// <param name="d">Dependency object whose dependency property value was changed.</param>
        /// <param name="e">Event arguments, including the new dependency property value.</param>
        private static void DwellTimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EyeAssistWpfInteractor interactor = EyeAssistWpfInteractorAgent.EyeAssistAgent.FindInteractor((FrameworkElement)d);
            if (interactor != null)
            {
                interactor.DwellTimeCachedValue = (int)e.NewValue;
            }
        }

        /// <summary>
        /// This callback updates the "always interactive" cached value of an Eye Assist element when it changes.
        /// </summary>
        /// <param name="d">Dependency object whose dependency property value was changed.</param>
        /// <param name="e">Event arguments, including the new dependency property value.</param>
        private static void IsAlwaysInteractiveChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EyeAssistWpfInteractor interactor = EyeAssistWpfInteractorAgent.EyeAssistAgent.FindInteractor((FrameworkElement)d);
            if (interactor != null)
            {
                interactor.IsAlwaysInteractiveCachedValue = (bool)e.NewValue;
            }
        }
    }
}
