/*
 * Holds the screen region of an interaction object as a bounds type plus an optional rectangular
 * payload, and moves it between typed and property-bag form. None bounds carry no payload and
 * Rectangular bounds carry one, and Validate enforces that pairing. Create(IPropertyBag) rebuilds
 * the payload from a nested bag and keeps unknown keys as extra properties. EnsureTypeProperties
 * exposes BoundsType and Data back as bag entries, and the two Convert methods replace the
 * rectangle with its pixel-space or millimetre-space form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.EyeX.Foundation
{
    public class Bounds : InteractionObjectBase, IBounds2, IBounds, ICopyable<Bounds>, IClientSpaceConvertable, IServerSpaceConvertable, IValidatable
    {
        private RectangularPayload _payload;

        /// <summary>
        /// One shared instance, returned by Create(null); callers receive this same object rather
        /// than a new one each time.
        /// </summary>
        public static Bounds Empty = new Bounds
        {
            BoundsType = BoundsType.None,
            Data = null
        };

        /// <summary>
        /// Both accessors go through the payload, which stays null for None bounds made by
        /// CreateNone or Empty.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return _payload.Rectangle; }
            set { _payload.Rectangle = value; }
        }

        public BoundsType BoundsType
        {
            get;
            private set;
        }

        IPropertyBag IBounds.Data
        {
            get { return _payload; }
        }

        public RectangularPayload Data
        {
            get { return _payload; }
            private set { _payload = value; }
        }

        /// <summary>
        /// The payload is left unset, giving the None-with-no-data pairing that Validate accepts.
        /// </summary>
        public static Bounds CreateNone()
        {
            return new Bounds
            {
                BoundsType = BoundsType.None
            };
        }

        public static Bounds CreateRectangular(double top, double left, double width, double height)
        {
            return CreateRectangular(new Rectangle(top, left, width, height));
        }

        public static Bounds CreateRectangular(Rectangle rect)
        {
            return new Bounds
            {
                BoundsType = BoundsType.Rectangular,
                Data = new RectangularPayload
                {
                    Rectangle = rect
                }
            };
        }

        public static Bounds Create(IPropertyBag sourceBag)
        {
            if (sourceBag == null)
            {
                return Empty;
            }

            var boundsType = sourceBag.GetValue<BoundsType>("BoundsType");
            // Data is optional here: a missing entry leaves the payload null, as None bounds need.
            var data = sourceBag.GetValueOrDefault<IPropertyBag>("Data");
            
            var self = new Bounds
            {
                BoundsType = boundsType,
                _payload = data != null ? RectangularPayload.Create(data) : null,
            };

            var allProps = sourceBag.GetProperties();

            // The Any test matches the Where below and only decides whether the loop runs;
            // BoundsType and Data never become extra properties.
            if (allProps.Any(prop => prop.Name != "BoundsType" && prop.Name != "Data"))
            {
                var extraProperties = allProps.Where(prop => prop.Name != "BoundsType" && prop.Name != "Data");

                foreach (var extraProperty in extraProperties)
                {
                    self.CreateProperty(extraProperty.Name, extraProperty.Value, extraProperty.ValueType, extraProperty.Attributes);
                }
            }

            return self;
        }


        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            // None bounds are skipped, so their null payload is never read. The rectangle is
            // replaced by the converted value returned from the space changer.
            if (BoundsType != BoundsType.None)
            {
                Rectangle = spaceChanger.ToPixelSpace(Rectangle);
            }
        }

        public void ConvertToServerCoordinates(ISpaceChanger spaceChanger)
        {
            // Same guard as above, converting toward millimetre space.
            if (BoundsType != BoundsType.None)
            {
                Rectangle = spaceChanger.ToMmSpace(Rectangle);
            }
        }

        /// <summary>
        /// A null payload, as on None bounds, stays null in the copy.
        /// </summary>
        public Bounds CreateDeepCopy()
        {
            var result = new Bounds
            {
                BoundsType = BoundsType,
                _payload = _payload != null ? _payload.CreateDeepCopy() : null
            };

            if (ExtraProperties != null)
            {
                // The copy is passed through a base-typed local because a ref argument must match
                // the parameter type exactly.
                var tmpResult = (InteractionObjectBase)result;
                CopyExtraProperties(ref tmpResult);
            }

            return result; 
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is private and init is generated.")]
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<Bounds> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<Bounds>
            {
                InteractionObject = this
            };

            pc.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BoundsType",
                    new FuncProperty<Bounds, BoundsType>(
                        "BoundsType",
                        bounds => bounds.BoundsType,
                        (bounds, boundsType) => { bounds.BoundsType = boundsType; }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "Data",
                    new FuncProperty<Bounds, IPropertyBag>(
                        "Data",
                        bounds => bounds._payload,
                        (bounds, value) =>
                        {
                            // A RectangularPayload is stored as is, and any other non-null bag is
                            // converted with RectangularPayload.Create. A null value leaves the
                            // current payload unchanged, so this entry cannot clear the data.
                            var castData = value as RectangularPayload;
                            if (castData != null)
                            {
                                bounds._payload = castData;
                            }
                            else
                            {
                                var propertyBag = value;
                                if (propertyBag != null)
                                {
                                    bounds._payload = RectangularPayload.Create(propertyBag);
                                }
                            }
                        }
                    )
                    { PropertyCollection = pc }
                }
            };
            return pc;
        }

        public void Validate()
        {
            // Each type is checked on its own: None with data, Rectangular without data and any
            // other enum value all throw, and only the two matching pairings return normally.
            switch (BoundsType)
            {
                case BoundsType.None:
                    if (Data != null)
                    {
                        throw new Exception("Bounds of type None may not contain data");
                    }
                    break;
                case BoundsType.Rectangular:
                    if (Data == null)
                    {
                        throw new Exception("Missing bounds data");
                    }
                    break;
                default:
                    throw new Exception(string.Format("Unknown bounds type: {0}", BoundsType));
            }
        }
    }
}
