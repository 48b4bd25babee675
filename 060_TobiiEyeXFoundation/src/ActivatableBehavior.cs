/*
 * Models an activation behavior as a property-bag object whose payload holds two flags: tentative
 * focus and small item detection. An instance is built either from flag values or from an incoming
 * bag. In the bag case, the nested "Data" bag is parsed by ActivatablePayload.Create, and any
 * other top-level entries are re-added with CreateProperty so they are kept. Both classes expose
 * their fields to the base through EnsureTypeProperties, which builds FuncProperty getter/setter
 * pairs bound back to the instance. CreateDeepCopy copies the fields, the payload and any extra
 * properties.
 */
namespace Tobii.EyeX.Foundation
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Common;
  using Common.PropertyBag;
  using Framework;
  using Tobii.Interaction.Framework;

  public class ActivatableBehavior : InteractionObjectBase, IBehavior, ICopyable<ActivatableBehavior>
  {
    private ActivatablePayload _payload;

    /// <summary>
    /// Both flags default to false, so calling Create with no arguments gives a payload with both
    /// features off.
    /// </summary>
    public static ActivatableBehavior Create(bool isTentativeFocusEnabled = false, bool isSmallItemDetectionEnabled = false)
    {
      return new ActivatableBehavior
      {
        _payload = new ActivatablePayload()
        {
          IsTentativeFocusEnabled = isTentativeFocusEnabled,
          IsSmallItemDetectionEnabled = isSmallItemDetectionEnabled
        }
      };
    }

    public static ActivatableBehavior Create(IPropertyBag sourceBag)
    {
      // The payload is read as a nested bag under "Data" and parsed by ActivatablePayload.Create,
      // which supplies false for any flag the bag lacks.
      var payload = sourceBag.GetValueLean<IPropertyBag>("Data");
      var activatableBehavior = new ActivatableBehavior
      {
        _payload = ActivatablePayload.Create(payload)
      };

      var sourceBagProperties = sourceBag.GetProperties();
      // Extra entries are copied only when the bag holds more than two properties. For example, a
      // bag with BehaviorType, Data and Tag has three, so Tag is re-created on the new behavior
      // while BehaviorType and Data are filtered out.
      if (sourceBagProperties.Length > 2)
      {
        var missingProperties = sourceBagProperties
          .Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data");

        foreach (var missingProperty in missingProperties)
        {
          activatableBehavior.CreateProperty(
              missingProperty.Name,
              missingProperty.Value,
              missingProperty.ValueType,
              missingProperty.Attributes);
        }
      }

      return activatableBehavior;
    }

    #region IBehavior Members

    /// <summary>
    /// Constant: the matching "BehaviorType" entry in EnsureFuncProperties also returns Activation
    /// and ignores any value written to it.
    /// </summary>
    public BehaviorType BehaviorType { get { return BehaviorType.Activation; } }

    /// <summary>
    /// The explicit interface member and the public one return the same payload instance, so
    /// changes made through either are seen by both.
    /// </summary>
    IPropertyBag IBehavior.Data { get { return _payload; } }
    public ActivatablePayload Data { get { return _payload; } }

    #endregion

    #region ICopyable<ActivatableBehavior> Members

    public ActivatableBehavior CreateDeepCopy()
    {
      var copy = new ActivatableBehavior()
      {
        _payload = this._payload.CreateDeepCopy()
      };

      // Extra properties are copied only when the base holds some. The copy goes into an
      // InteractionObjectBase local because C# requires a ref argument's variable to have exactly
      // the parameter's type.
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

    /// <summary>
    /// Builds a fresh property dictionary on each call. Each entry reads and writes the instance's
    /// fields through delegates, so the base can treat those fields as named bag properties.
    /// </summary>
    protected override Dictionary<string, IProperty> EnsureTypeProperties()
    {
      return EnsureFuncProperties().Properties;
    }

    /// <summary>
    /// The collection points at this instance and each FuncProperty points back at the collection,
    /// which ties the delegates to the object they act on.
    /// </summary>
    private PropertyCollection<ActivatableBehavior> EnsureFuncProperties()
    {
      var funcPropertyCollection = new PropertyCollection<ActivatableBehavior>()
      {
        InteractionObject = this
      };

      funcPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "BehaviorType", 
          new FuncProperty<ActivatableBehavior, BehaviorType>(
            "BehaviorType", 
            (ActivatableBehavior _) => BehaviorType.Activation,
            (ActivatableBehavior _, BehaviorType __) => { /* do nothing*/ })
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Data", 
          new FuncProperty<ActivatableBehavior, ActivatablePayload>(
            "Data",
            (ActivatableBehavior behavior) => behavior._payload,
            (ActivatableBehavior behavior, ActivatablePayload value) => { behavior._payload = value; })
          {
            PropertyCollection = funcPropertyCollection
          }
        }
      };

      return funcPropertyCollection;
    }
    #endregion
  }

  public class ActivatablePayload : InteractionObjectBase, ICopyable<ActivatablePayload>
  {
    /// <summary>
    /// These protected backing fields are also read and written directly by the deep copy and the
    /// FuncProperty delegates, bypassing the properties.
    /// </summary>
    protected bool _isTentativeFocusEnabled;
    protected bool _isSmallItemDetectionEnabled;

    public bool IsTentativeFocusEnabled
    {
      get
      {
        return _isTentativeFocusEnabled;
      }

      set
      {
        _isTentativeFocusEnabled = value;
      }
    }

    public bool IsSmallItemDetectionEnabled
    {
      get
      {
        return _isSmallItemDetectionEnabled;
      }

      set
      {
        _isSmallItemDetectionEnabled = value;
      }
    }

    public static ActivatablePayload Create(IPropertyBag sourceBag)
    {
      var foundCount = 2;
      // foundCount starts at 2, the number of known keys. Each fallback that runs lowers it by one
      // and yields false, so afterwards it counts how many of the two flags the bag supplied.
      var isTentativeFocusEnabled = sourceBag.GetValueOrFallback("IsTentativeFocusEnabled", () => { --foundCount; return false; });
      var isSmallItemDetectionEnabled = sourceBag.GetValueOrFallback("IsSmallItemDetectionEnabled", () => { --foundCount; return false; });

      var behavior = new ActivatablePayload()
      {
        IsTentativeFocusEnabled = isTentativeFocusEnabled,
        IsSmallItemDetectionEnabled = isSmallItemDetectionEnabled
      };

      var sourceBagProperties = sourceBag.GetProperties();
      // Example: a bag holding IsTentativeFocusEnabled and Foo makes the second fallback run, so
      // foundCount is 1. Two properties exceed 1, so Foo is re-created while the known flag is
      // filtered out. With both flags and nothing else, 2 is not above 2 and the loop is skipped.
      if (sourceBagProperties.Length > foundCount)
      {
        var missingProperties = sourceBagProperties
          .Where(prop => prop.Name != "IsTentativeFocusEnabled" && prop.Name != "IsSmallItemDetectionEnabled");

        foreach (var missingProperty in missingProperties)
        {
          behavior.CreateProperty(
              missingProperty.Name,
              missingProperty.Value,
              missingProperty.ValueType,
              missingProperty.Attributes);
        }
      }

      return behavior;
    }

    #region ICopyable<ActivatablePayload> Members

    public ActivatablePayload CreateDeepCopy()
    {
      // Both fields are bools, so assigning them gives an independent copy; only the extra
      // properties need the base helper.
      var copy = new ActivatablePayload()
      {
        _isTentativeFocusEnabled = this._isTentativeFocusEnabled,
        _isSmallItemDetectionEnabled = this._isSmallItemDetectionEnabled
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

    private PropertyCollection<ActivatablePayload> EnsureFuncProperties()
    {
      var activatablePayloadFuncPropertyCollection = new PropertyCollection<ActivatablePayload>()
      {
        InteractionObject = this
      };

      activatablePayloadFuncPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "IsTentativeFocusEnabled", 
          new FuncProperty<ActivatablePayload, bool>(
            "IsTentativeFocusEnabled", 
            (ActivatablePayload payload) => payload._isTentativeFocusEnabled,
            (ActivatablePayload payload, bool value) => { payload._isTentativeFocusEnabled = value; })
          {
            PropertyCollection = activatablePayloadFuncPropertyCollection
          }
        },
        { 
          "IsSmallItemDetectionEnabled", 
          new FuncProperty<ActivatablePayload, bool>(
            "IsSmallItemDetectionEnabled",
            (ActivatablePayload payload) => payload._isSmallItemDetectionEnabled,
            (ActivatablePayload payload, bool value) => { payload._isSmallItemDetectionEnabled = value; })
          {
            PropertyCollection = activatablePayloadFuncPropertyCollection
          }
        }
      };

      return activatablePayloadFuncPropertyCollection;
    }
    #endregion
  }
}
