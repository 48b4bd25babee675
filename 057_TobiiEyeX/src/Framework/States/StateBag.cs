/*
 * Pairs a path with a property bag whose single top-level entry is named after the path's last
 * segment. For a node at "a.b", the data looks like {"b": ...}. The public constructor enforces
 * that shape, the factories build it, and the property-bag conversion round-trips the path and
 * data as two named entries.
 */
using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework.States
{
  [InteractionObjectType(InteractionObjectType.State)]
  public class StateBag : IStateBag, IPropertyBagConvertible, IPropertyBagFactory
  {
    public StateBag(PropertyPath representsNode, IPropertyBag data)
    {
      // The data must contain the leaf's name. For "gaze.point", a bag without a "point" property
      // is rejected.
      if (representsNode == null || representsNode.IsEmpty())
        throw new Exception("Path cannot be null or empty.");

      if (!data.TryGetProperty(representsNode.Leaf().Path, out IProperty _))
        throw new Exception("Malformed data bag.");

      RepresentsNode = representsNode;
      Data = data;
    }

    private StateBag()
    {
    }

    public PropertyPath RepresentsNode { get; private set; }
    public IPropertyBag Data { get; private set; }

    /// <summary>
    /// Only null is rejected here, so an empty path is accepted, unlike in the constructor and
    /// CreateForValue. The leaf gets an empty mutable bag.
    /// </summary>
    public static StateBag CreateEmpty(PropertyPath representsNode)
    {
      if (representsNode == null)
        throw new Exception("Path cannot be null or empty.");

      var emptyBag = new StateBag
      {
        RepresentsNode = representsNode
      };
      var dataBuilder = new PropertyBagBuilder();
      dataBuilder.Add(representsNode.Leaf().Path, new MutablePropertyBag());
      emptyBag.Data = dataBuilder.Build();

      return emptyBag;
    }

    /// <summary>
    /// Wraps a single value under the leaf name, which is how GetDefaultState returns {"default":
    /// value}.
    /// </summary>
    public static StateBag CreateForValue(PropertyPath representsNode, object value)
    {
      if (representsNode == null || representsNode.IsEmpty())
        throw new Exception("Path cannot be null or empty.");

      var bag = new StateBag
      {
        RepresentsNode = representsNode
      };
      var dataBuilder = new PropertyBagBuilder();
      dataBuilder.Add(representsNode.Leaf().Path, value);
      bag.Data = dataBuilder.Build();

      return bag;
    }

    /// <summary>
    /// Both the path and the data are duplicated, so changing the copy leaves the original
    /// untouched.
    /// </summary>
    public IStateBag Copy()
    {
      return new StateBag
      {
        RepresentsNode = new PropertyPath(RepresentsNode.Path),
        Data = Data.CreateDeepCopy()
      };
    }

    public IPropertyBag ConvertToPropertyBag()
    {
      // FromPropertyBag reads these same two entry names.
      var bag = new PropertyBagBuilder();
      bag.Add("StatePath", RepresentsNode.Path);
      bag.Add("Data", Data);
      return bag.Build();
    }

    public static StateBag CreateFromPropertyBag(IPropertyBag propertyBag)
    {
      var stateBag = new StateBag();
      if (!stateBag.FromPropertyBag(propertyBag))
        return null;

      return stateBag;
    }

    public bool FromPropertyBag(IPropertyBag propertyBag)
    {
      // Reads the two entries ConvertToPropertyBag writes; the data bag is stored without copying.
      if (!propertyBag.TryGetValue("StatePath", out string pathString) ||
          !propertyBag.TryGetValue("Data", out IPropertyBag data))
        return false;

      RepresentsNode = new PropertyPath(pathString);
      Data = data;

      return true;
    }
  }
}
