/*
 * Turns a timestamped eye position package into an EyePositionData behavior. The package's
 * timestamp is kept on the behavior and its data is placed in an EyePositionDataPayload. As in the
 * other behaviors, BehaviorType is fixed. The timestamp and payload are readable publicly but
 * writable only through the "Timestamp" and "Data" FuncProperty entries. CreateDeepCopy
 * deep-copies the payload and extra properties.
 */
namespace Tobii.EyeX.Foundation
{
  using System.Collections.Generic;

  using Common;
  using Common.PropertyBag;
  using Framework;
  using Tobii.Interaction.Framework;

  public class EyePositionDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<EyePositionDataEventBehavior>
  {
    private EyePositionDataPayload _payload;
    private double _timestamp;

    /// <summary>
    /// The payload receives the package's Data as it is, and the timestamp is taken from the same
    /// package.
    /// </summary>
    public static EyePositionDataEventBehavior Create(TimestampedEyePositionPackage timestampedEyePositionPackage)
    {
      return new EyePositionDataEventBehavior()
      {
        _timestamp = timestampedEyePositionPackage.Timestamp,
        _payload = new EyePositionDataPayload()
        {
          TimestampedEyePosition = timestampedEyePositionPackage.Data
        }
      };
    }

    #region IBehavior Members

    /// <summary>
    /// Constant: the "BehaviorType" FuncProperty returns the same value and discards writes.
    /// </summary>
    public BehaviorType BehaviorType { get { return BehaviorType.EyePositionData; } }

    public double Timestamp { get { return _timestamp; } }

    IPropertyBag IBehavior.Data { get { return _payload; } }
    public EyePositionDataPayload Data { get { return _payload; } }

    #endregion

    #region ICopyable<EyePositionDataEventBehavior> Members

    public EyePositionDataEventBehavior CreateDeepCopy()
    {
      var copy = new EyePositionDataEventBehavior()
      {
        _timestamp = this._timestamp,
        _payload = this._payload.CreateDeepCopy()
      };

      if (ExtraProperties != null)
      {
        InteractionObjectBase baseCopy = copy;

        // Runs only when extra properties exist, passing a base-typed local because a ref argument
        // must match the parameter type exactly.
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

    private PropertyCollection<EyePositionDataEventBehavior> EnsureFuncProperties()
    {
      var funcPropertyCollection = new PropertyCollection<EyePositionDataEventBehavior>()
      {
        InteractionObject = this
      };

      // The three entries, BehaviorType, Timestamp and Data, mirror the public members so the base
      // can read them by name; Timestamp and Data can also be written this way.
      funcPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "BehaviorType", 
          new FuncProperty<EyePositionDataEventBehavior, BehaviorType>(
            "BehaviorType", 
            (EyePositionDataEventBehavior _) => BehaviorType.EyePositionData,
            (EyePositionDataEventBehavior _, BehaviorType __) => { /* do nothing*/ })
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Timestamp", 
          new FuncProperty<EyePositionDataEventBehavior, double>(
            "Timestamp",
            (EyePositionDataEventBehavior behavior) => behavior._timestamp,
            (EyePositionDataEventBehavior behavior, double value) => { behavior._timestamp = value; })
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Data", 
          new FuncProperty<EyePositionDataEventBehavior, EyePositionDataPayload>(
            "Data",
            (EyePositionDataEventBehavior behavior) => behavior._payload,
            (EyePositionDataEventBehavior behavior, EyePositionDataPayload value) => { behavior._payload = value; })
          {
            PropertyCollection = funcPropertyCollection
          }
        }
      };

      return funcPropertyCollection;
    }
    #endregion
  }
}
