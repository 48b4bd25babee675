/*
 * Represents an activation event as a timestamped behavior whose payload records which event
 * happened plus two focus flags. One factory builds a focus change carrying caller-supplied flags.
 * The other builds an activation that reports activation focus without tentative focus. Both
 * classes expose their state to the base as named FuncProperty entries, so the timestamp and
 * payload can be written through the property bag even though the public members are read-only.
 * CreateDeepCopy copies the timestamp, deep-copies the payload and carries over extra properties.
 */
namespace Tobii.EyeX.Foundation
{
  using System.Collections.Generic;
  using Common;
  using Common.PropertyBag;
  using Framework;
  using Tobii.Interaction.Framework;

  public class ActivatableEventBehavior : InteractionObjectBase, IBehavior, ICopyable<ActivatableEventBehavior>
  {
    private ActivationEventPayload _payload;
    /// <summary>
    /// Set only by the factories, the deep copy or the "Timestamp" FuncProperty; the public
    /// Timestamp property has no setter.
    /// </summary>
    private double _timestamp;

    #region Interface (Properties)

    /// <summary>
    /// Same value as ActivatableBehavior reports, so both kinds appear as Activation behaviors.
    /// </summary>
    public BehaviorType BehaviorType { get { return BehaviorType.Activation; } }

    public double Timestamp { get { return _timestamp; } }

    IPropertyBag IBehavior.Data { get { return _payload; } }
    public ActivationEventPayload Data { get { return _payload; } }

    #endregion

    #region Interface (Methods)

    /// <summary>
    /// The two focus flags are stored exactly as given, independently of each other.
    /// </summary>
    public static ActivatableEventBehavior CreateFocusEvent(double timestamp, bool hasTentativeActivationFocus, bool hasActivationFocus)
    {
      return new ActivatableEventBehavior
      {
        _timestamp = timestamp,
        _payload = new ActivationEventPayload()
        {
          ActivatableEventType = ActivatableEventType.ActivationFocusChanged,
          HasTentativeActivationFocus = hasTentativeActivationFocus,
          HasActivationFocus = hasActivationFocus
        }
      };
    }

    /// <summary>
    /// An activation always reports HasActivationFocus true and HasTentativeActivationFocus false,
    /// regardless of any earlier focus event.
    /// </summary>
    public static ActivatableEventBehavior CreateActivationEvent(double timestamp)
    {
      return new ActivatableEventBehavior()
      {
        _timestamp = timestamp,
        _payload = new ActivationEventPayload()
        {
          ActivatableEventType = ActivatableEventType.Activated,
          HasTentativeActivationFocus = false,
          HasActivationFocus = true
        }
      };
    }

    #endregion

    #region ICopyable<ActivatableEventBehavior> Members

    public ActivatableEventBehavior CreateDeepCopy()
    {
      var copy = new ActivatableEventBehavior()
      {
        _timestamp = this._timestamp,
        _payload = this._payload.CreateDeepCopy()
      };

      if (ExtraProperties != null)
      {
        InteractionObjectBase baseCopy = copy;

        // The ref argument must be a variable typed exactly as the parameter, hence the
        // InteractionObjectBase local that refers to the same copy.
        this.CopyExtraProperties(ref baseCopy);
      }

      return copy;
    }

    public object CreateDeepObjectCopy()
    {
      return CreateDeepCopy();
    }

    #endregion

    #region InteractionObjectBase Overrides

    protected override Dictionary<string, IProperty> EnsureTypeProperties()
    {
      return EnsureFuncProperties().Properties;
    }

    private PropertyCollection<ActivatableEventBehavior> EnsureFuncProperties()
    {
      var funcPropertyCollection = new PropertyCollection<ActivatableEventBehavior>()
      {
        InteractionObject = this
      };

      funcPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "BehaviorType", 
          new FuncProperty<ActivatableEventBehavior, BehaviorType>(
            "BehaviorType", 
            (ActivatableEventBehavior _) => BehaviorType.Activation,
            (ActivatableEventBehavior _, BehaviorType __) => { /* do nothing*/ })
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Timestamp", 
          new FuncProperty<ActivatableEventBehavior, double>(
            "Timestamp",
            (ActivatableEventBehavior behavior) => behavior._timestamp,
            (ActivatableEventBehavior behavior, double value) => { behavior._timestamp = value; })
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Data", 
          new FuncProperty<ActivatableEventBehavior, ActivationEventPayload>(
            "Data",
            (ActivatableEventBehavior behavior) => behavior._payload,
            (ActivatableEventBehavior behavior, ActivationEventPayload value) => { behavior._payload = value; })
          {
            PropertyCollection = funcPropertyCollection
          }
        }
      };

      return funcPropertyCollection;
    }
    #endregion
  }

  public class ActivationEventPayload : InteractionObjectBase, ICopyable<ActivationEventPayload>
  {
    /// <summary>
    /// Unlike ActivatablePayload, these are auto-properties, so the FuncProperty delegates below go
    /// through the property accessors.
    /// </summary>
    public ActivatableEventType ActivatableEventType { get; set; }

    /// <summary>
    /// Gets true when e.g. the element is supposed to have tentative focus state.
    /// </summary>
    public bool HasTentativeActivationFocus { get; set; }

    /// <summary>
    /// Gets true when e.g. the element is supposed to have activation focus.
    /// </summary>
    public bool HasActivationFocus { get; set; }

    #region ICopyable<ActivationEventPayload> Members

    public ActivationEventPayload CreateDeepCopy()
    {
      // All three values are an enum or bools, so copying them yields an independent payload;
      // extra properties are handled by the base helper below.
      var copy = new ActivationEventPayload()
      {
        ActivatableEventType = this.ActivatableEventType,
        HasTentativeActivationFocus = this.HasTentativeActivationFocus,
        HasActivationFocus = this.HasActivationFocus
      };

      if (ExtraProperties != null)
      {
        InteractionObjectBase baseCopy = copy;

        CopyExtraProperties(ref baseCopy);
      }

      return copy;
    }

    public object CreateDeepObjectCopy()
    {
      return CreateDeepCopy();
    }

    #endregion

    #region InteractionObjectBase Overrides

    protected override Dictionary<string, IProperty> EnsureTypeProperties()
    {
      return EnsureFuncProperties().Properties;
    }

    /// <summary>
    /// Exposes one entry per public property, and each delegate reads or writes that property on
    /// the payload passed to it.
    /// </summary>
    private PropertyCollection<ActivationEventPayload> EnsureFuncProperties()
    {
      var activationEventPayloadFuncPropertyCollection = new PropertyCollection<ActivationEventPayload>()
      {
        InteractionObject = this
      };

      activationEventPayloadFuncPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "ActivatableEventType", 
          new FuncProperty<ActivationEventPayload, ActivatableEventType>(
            "ActivatableEventType", 
            (ActivationEventPayload payload) => payload.ActivatableEventType,
            (ActivationEventPayload payload, ActivatableEventType value) => { payload.ActivatableEventType = value; }) 
          {
            PropertyCollection = activationEventPayloadFuncPropertyCollection
          }
        },
        { 
          "HasTentativeActivationFocus", 
          new FuncProperty<ActivationEventPayload, bool>(
            "HasTentativeActivationFocus",
            (ActivationEventPayload payload) => payload.HasTentativeActivationFocus,
            (ActivationEventPayload payload, bool value) => { payload.HasTentativeActivationFocus = value; })
          {
            PropertyCollection = activationEventPayloadFuncPropertyCollection
          }
        },
        { 
          "HasActivationFocus", 
          new FuncProperty<ActivationEventPayload, bool>(
            "HasActivationFocus",
            (ActivationEventPayload payload) => payload.HasActivationFocus,
            (ActivationEventPayload payload, bool value) => { payload.HasActivationFocus = value; })
          {
            PropertyCollection = activationEventPayloadFuncPropertyCollection
          }
        }
      };

      return activationEventPayloadFuncPropertyCollection;
    }

    #endregion
  }
}
