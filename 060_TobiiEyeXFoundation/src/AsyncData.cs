/*
 * Wraps a property bag with an interaction object type, optionally tagged with a result code
 * stored as an extra "Result" value. When no type is given, it is taken from the bag if the bag is
 * itself an interaction object; otherwise AsyncData is used. Data and Type are also exposed as
 * named FuncProperty entries.
 */
namespace Tobii.EyeX.Foundation
{
  using System;
  using System.Collections.Generic;
  using Common;
  using Common.PropertyBag;
  using Framework;
  using Tobii.Interaction.Framework;

  public class AsyncData : InteractionObjectBase, ICopyable<AsyncData>
  {
    public IPropertyBag Data { get; private set; }
    public InteractionObjectType Type { get; private set; }

    public static AsyncData Create(IPropertyBag data, ResultCode? result)
    {
      // Infers the type from the bag, then chains to the three-argument overload.
      return Create(data, GetObjectType(data), result);
    }

    public static AsyncData Create(IPropertyBag data, InteractionObjectType type)
    {
      return new AsyncData
      {
        Data = data,
        Type = type
      };
    }

    public static AsyncData Create(IPropertyBag data, InteractionObjectType type, ResultCode? result)
    {
      var asyncData = new AsyncData
      {
        Data = data,
        Type = type
      };

      // A null result adds nothing, so the "Result" entry exists only when a code was given.
      if (result.HasValue)
      {
        asyncData.SetValue("Result", result.Value);
      }

      return asyncData;
    }

    public static AsyncData Create()
    {
      // Leaves Data null and Type at its default enum value.
      return new AsyncData();
    }

    private static InteractionObjectType GetObjectType(IPropertyBag data)
    {
      var interactionObject = data as IInteractionObject;
      // A null bag, or one that is not an IInteractionObject, falls back to AsyncData, because the
      // as cast yields null in both cases.
      return interactionObject != null ? interactionObject.GetInteractionObjectType() : InteractionObjectType.AsyncData;
    }

    #region ICopyable<AsyncData> Members

    public AsyncData CreateDeepCopy()
    {
      var copy = new AsyncData()
      {
        Data = Data,
        Type = Type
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

    private PropertyCollection<AsyncData> EnsureFuncProperties()
    {
      var funcPropertyCollection = new PropertyCollection<AsyncData>()
      {
        InteractionObject = this
      };

      funcPropertyCollection.Properties = new Dictionary<string, IProperty>()
      {
        { 
          "Data", 
          new FuncProperty<AsyncData, IPropertyBag>(
            "Data", 
            (AsyncData asyncData) => asyncData.Data,
            (AsyncData asyncData, IPropertyBag value) => { asyncData.Data = value; }) 
          {
            PropertyCollection = funcPropertyCollection
          }
        },
        { 
          "Type", 
          new FuncProperty<AsyncData, InteractionObjectType>
            ("Type",
            (AsyncData asyncData) => asyncData.Type,
            (AsyncData asyncData, InteractionObjectType value) => { asyncData.Type = value; })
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
