/*
 * Builds interactors, the objects that pair an id, parent id, window id, depth Z, bounds, optional
 * mask and a list of behaviors, and turns them into keyed property maps. They come from plain
 * arguments or from a property bag; the bag path dispatches each behavior entry by its type and
 * keeps any unrecognised bag entries as extra properties. The interactor can move its bounds, mask
 * rectangle and behaviors into server coordinates and its bounds back into client coordinates. It
 * can also be deep-copied. Its fields are read and written both through the public properties and
 * through the getter/setter lambdas that EnsureFuncProperties hands out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class Interactor : InteractionObjectBase, IInteractor, ICopyable<Interactor>, ICopyableObject, IServerSpaceConvertable, IClientSpaceConvertable
    {
        /// <summary>
        /// Shared instance with empty-string ids and an empty, zero-capacity behavior list; its
        /// Bounds, Mask and MaskBounds stay unset.
        /// </summary>
        public static Interactor Default = new Interactor { Id = string.Empty, ParentId = string.Empty, WindowId = string.Empty, Behaviors = new List<IBehavior>(0) };
        protected Interactor() { }

        protected static Interactor Create()
        {
            return new Interactor();
        }

        #region Constructors
        /// <summary>
        /// A null behaviors argument becomes an empty list. Bounds that are already a concrete
        /// Bounds are stored as given; any other IBounds goes through Bounds.Create.
        /// </summary>
        public static Interactor Create(string id, string parentId, string windowId, double z = 0.0,
            IBounds bounds = null, IEnumerable<IBehavior> behaviors = null,
            bool isEnabled = true, bool isDeleted = false)
        {
            return new Interactor
            {
                Id = id,
                ParentId = parentId,
                WindowId = windowId,
                Z = z,
                Behaviors = behaviors ?? new List<IBehavior>(),
                IsEnabled = isEnabled,
                IsDeleted = isDeleted,
                Bounds = bounds as Bounds ?? Bounds.Create(bounds),
            };
        }
        /// <summary>
        /// Id, ParentId and WindowId are read without a fallback. The other seven known keys fall
        /// back to defaults when absent, and each such fallback lowers foundCount. foundCount then
        /// equals the number of known keys the bag holds, and any property beyond that count is
        /// treated as extra.
        /// </summary>
        public static Interactor Create(IPropertyBag sourceBag)
        {
            var newInstance = Create();
            int foundCount = 10;
            newInstance._id = sourceBag.GetValue<string>("Id");
            newInstance._parentId = sourceBag.GetValue<string>("ParentId");
            newInstance._windowId = WindowIdFixupUtil.Fix(sourceBag.GetValue<string>("WindowId"));
            // Missing Z becomes 0 and missing IsEnabled becomes true. Missing IsDeleted becomes
            // false.
            newInstance._z = sourceBag.GetValueOrFallback<double>("Z", () => { foundCount--; return default; });
            newInstance._isEnabled = sourceBag.GetValueOrFallback<bool>("IsEnabled", () => { foundCount--; return true; });
            newInstance._isDeleted = sourceBag.GetValueOrFallback<bool>("IsDeleted", () => { foundCount--; return false; });
            if (sourceBag.TryGetProperty("Bounds", out var boundsProperty))
            {
                newInstance.Bounds = Bounds.Create((IPropertyBag)boundsProperty.Value);
            }
            else { foundCount--; newInstance.Bounds=Bounds.Empty; }
            var newCollection = new List<IBehavior>();
            if (sourceBag.TryGetProperty("Behaviors", out var behaviorsProperty))
            {
                // Each element of the behaviors value is cast to IPropertyBag. A BehaviorType with
                // no dedicated case still yields a generic Behavior, so no entry is dropped.
                foreach (IPropertyBag behaviorProperty in (IEnumerable)behaviorsProperty.Value)
                {
                    switch (behaviorProperty.GetValue<BehaviorType>("BehaviorType"))
                    {
                        case BehaviorType.GazePointData:
                            newCollection.Add(GazePointDataBehavior.Create(behaviorProperty));
                            continue;
                        case BehaviorType.GazeAware:
                            newCollection.Add(GazeAwareBehavior.Create(behaviorProperty));
                            continue;
                        case BehaviorType.Activatable:
                            newCollection.Add(ActivatableBehavior.Create(behaviorProperty));
                            continue;
                        case BehaviorType.Pannable:
                            newCollection.Add(PannableBehavior.Create(behaviorProperty));
                            continue;
                        case BehaviorType.FixationData:
                            newCollection.Add(FixationDataBehavior.Create(behaviorProperty));
                            continue;
                        default:
                            newCollection.Add(Behavior.Create(behaviorProperty));
                            continue;
                    }
                }
            }
            else { foundCount--; };
            newInstance.Behaviors = newCollection;
            var maskProperty = sourceBag.GetValueOrFallback<IPropertyBag>("Mask", () => { foundCount--; return default; });
            // An absent Mask leaves Mask null. An absent MaskBounds leaves MaskBounds without a
            // value.
            newInstance.Mask = maskProperty == null ? null : Mask.Create(maskProperty);
            var maskBoundsProperty = sourceBag.GetValueOrFallback<IPropertyBag>("MaskBounds", () => { foundCount--; return default; });
            if (maskBoundsProperty != null)
            {
                newInstance.MaskBounds = maskBoundsProperty.ToRectangle();
            }
            var properties = sourceBag.GetProperties();
            // Example: a bag holding all ten known keys plus "Foo" has 11 properties, which is
            // more than a foundCount of 10, so "Foo" is copied. A bag missing Mask and MaskBounds
            // but holding one extra key gives 9 > 8. When the counts are equal, the filter below
            // is skipped entirely.
            if (properties.Length > foundCount)
            {
                foreach (var propertyField in properties.Where(prop =>
                {
                    return prop.Name != "Id"
                        && prop.Name != "ParentId"
                        && prop.Name != "WindowId"
                        && prop.Name != "Z"
                        && prop.Name != "IsEnabled"
                        && prop.Name != "IsDeleted"
                        && prop.Name != "Bounds"
                        && prop.Name != "Behaviors"
                        && prop.Name != "Mask"
                        && prop.Name != "MaskBounds";
                }))
                {
                    // Entries with any name outside the ten known keys are kept as extra
                    // properties, with their value, value type and attributes.
                    newInstance.CreateProperty(propertyField.Name, propertyField.Value, propertyField.ValueType, propertyField.Attributes);
                }
            }
            return newInstance;
        }
        #endregion

        #region Coordinate Conversions

        public void ConvertToServerCoordinates(ISpaceChanger spaceChanger)
        {
            // The mask rectangle is converted first, so the interactor height it reads comes from
            // Bounds before Bounds itself is converted.
            ConvertMaskBoundsToServerCoordinates(spaceChanger);

            Bounds.ConvertToServerCoordinates(spaceChanger);

            // Only behaviors that implement IServerSpaceConvertable are converted; the rest are
            // left untouched.
            foreach (var serverCoordinateConvertible in Behaviors.OfType<IServerSpaceConvertable>())
            {
                serverCoordinateConvertible.ConvertToServerCoordinates(spaceChanger);
            }
        }

        /// <summary>
        /// Only a mask on a rectangle-shaped interactor is converted. The mask's vertical position
        /// is mirrored inside the interactor's height before being scaled to millimetres.
        /// </summary>
        private void ConvertMaskBoundsToServerCoordinates(ISpaceChanger spaceChanger)
        {
            if (!MaskBounds.HasValue)
            {
                return;
            }
            if (Bounds.BoundsType != BoundsType.Rectangle)
            {
                return;
            }

            var interactorHeight = Bounds.Rectangle.Height;

            Vector2 topLeft = MaskBounds.Value.TopLeft;
            var height = MaskBounds.Value.Height;
            // Example: interactor height 100, mask top 10, mask height 20 gives a new Y of 100 -
            // 10 - 20 = 70, so the mask keeps the same distance from the opposite edge.
            topLeft.Y = interactorHeight - topLeft.Y - height;

            Size size = MaskBounds.Value.Size;

            var maskTopLeft = spaceChanger.ToMmUnit(topLeft);
            var maskSize = spaceChanger.ToMm(size);
            MaskBounds = new Rectangle(maskTopLeft, maskSize);
        }
        /// <summary>
        /// Only Bounds is converted here; MaskBounds and the behaviors keep their server-side
        /// values.
        /// </summary>
        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            Bounds.ConvertToClientCoordinates(spaceChanger);
        }
        #endregion
        
        #region EnsureFuncProperties
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }
        
        /// <summary>
        /// Builds a fresh collection on each call, mapping the same ten names that
        /// Create(IPropertyBag) treats as known to getter/setter pairs. Each property points back
        /// to the collection that holds it.
        /// </summary>
        public PropertyCollection<Interactor> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<Interactor> { InteractionObject = this };
            propertyBag.Properties = new Dictionary<string, IProperty> {
                { "IsEnabled", new FuncProperty<Interactor, bool>("IsEnabled", interactor2 => interactor2._isEnabled, (interactor2, value)=> interactor2._isEnabled = value) { PropertyCollection = propertyBag } },
                { "IsDeleted", new FuncProperty<Interactor, bool>("IsDeleted", interactor2 => interactor2._isDeleted, (interactor2, value)=> interactor2._isDeleted = value) { PropertyCollection = propertyBag } },
                { "Id", new FuncProperty<Interactor, string>("Id", interactor2 => interactor2._id, (interactor2, value)=> interactor2._id = value) { PropertyCollection = propertyBag } },
                { "ParentId", new FuncProperty<Interactor, string>("ParentId", interactor2 => interactor2._parentId, (interactor2, value)=> interactor2._parentId = value) { PropertyCollection = propertyBag } },
                { "WindowId", new FuncProperty<Interactor, string>("WindowId", interactor2 => interactor2._windowId, (interactor2, value)=> interactor2._windowId = value) { PropertyCollection = propertyBag } },
                { "Z", new FuncProperty<Interactor, double>("Z", interactor2 => interactor2._z, (interactor2, value)=> interactor2._z = value) { PropertyCollection = propertyBag } },
                { "Behaviors", new FuncProperty<Interactor, IEnumerable<IBehavior>>("Behaviors", interactor2 => interactor2.Behaviors, (interactor2, value)=> interactor2.Behaviors = value) { PropertyCollection = propertyBag } },
                { "Bounds", new FuncProperty<Interactor, Bounds>("Bounds", interactor2 => interactor2.Bounds, (interactor2, value)=> interactor2.Bounds = value) { PropertyCollection = propertyBag } },
                { "Mask", new FuncProperty<Interactor, Mask>("Mask", interactor2 => interactor2.Mask, (interactor2, value)=> interactor2.Mask = value) { PropertyCollection = propertyBag } },
                { "MaskBounds", new FuncProperty<Interactor, Rectangle?>("MaskBounds", interactor2 => interactor2.MaskBounds, (interactor2, value)=> interactor2.MaskBounds = value) { PropertyCollection = propertyBag } },
            };
            return propertyBag;
        }

        #endregion
        #region Copy

        /// <summary>
        /// Scalar fields are copied directly. Bounds, Mask and copyable behaviors get their own
        /// deep copies, so changing the copy leaves this instance untouched.
        /// </summary>
        public Interactor CreateDeepCopy()
        {
            var result = new Interactor()
            {
                _isEnabled = _isEnabled,
                _isDeleted = _isDeleted,
                _id = _id,
                _parentId = _parentId,
                _windowId = _windowId,
                _z = _z,
            };

            if (Bounds != null)
            {
                result.Bounds = Bounds.CreateDeepCopy();
            }
            if (Behaviors != null)
            {
                // A behavior that does not implement ICopyable<IBehavior> becomes a null slot, so
                // the array keeps the same length and order as the source.
                result.Behaviors = Behaviors.Select(behavior =>
                {
                    if (behavior is ICopyable<IBehavior> copyableBehavior)
                    {
                        return copyableBehavior.CreateDeepCopy();
                    }
                    return null;
                }).ToArray();
            }
            result.Mask = Mask != null ? Mask.CreateDeepCopy() : null;
            // Rectangle? is a value type, so this assignment already gives the copy its own
            // rectangle.
            result.MaskBounds = MaskBounds.HasValue ? MaskBounds.Value : (Rectangle?)null;

            if (ExtraProperties != null)
            {
                // CopyExtraProperties takes the target by ref as the base type, so the copy is
                // passed through a base-typed local.
                InteractionObjectBase interactionObject = result;
                CopyExtraProperties(ref interactionObject);
            }

            return result;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }
        #endregion

        /// <summary>
        /// These backing fields are protected so that the property lambdas and CreateDeepCopy can
        /// write them directly.
        /// </summary>
        protected bool _isEnabled;
        public bool IsEnabled { get => _isEnabled; set => _isEnabled = value; }

        protected bool _isDeleted;
        public bool IsDeleted { get => _isDeleted; set => _isDeleted = value; }

        protected string _id;
        public string Id { get => _id; set => _id = value; }

        protected string _parentId;
        public string ParentId { get => _parentId; set => _parentId = value; }

        protected string _windowId;
        public string WindowId { get => _windowId; set => _windowId = value; }

        protected double _z;
        public double Z { get => _z; set => _z = value; }

        public IEnumerable<IBehavior> Behaviors { get; set; }

        public Bounds Bounds { get; set; }
        /// <summary>
        /// Explicit interface members expose the concrete Bounds and Mask through their interface
        /// types.
        /// </summary>
        IBounds IInteractor.Bounds => Bounds;

        public Mask Mask { get; set; }
        IMask IInteractor.Mask => Mask;
        public Rectangle? MaskBounds { get; set; }
    }
}
