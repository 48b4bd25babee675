using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// A base class for creating space converters. Takes an additional template parameter that defines
    /// the type of the objects to be converted.
    /// Implementors must override the ConverterFor property to define what converter goes with what
    /// type and override one or both of the ToMmSpace or ToPixelSpace methods.
    /// </summary>
    /// <typeparam name="TType">the type the converter is defined for - must be used as the key type in the space converter dictionary</typeparam>
    /// <typeparam name="TObject">the object type that is to be converted</typeparam>
    public abstract class SpaceConverterBase<TType, TObject> : ISpaceConverter<TType, TObject>
    {
        /// <summary>
        /// Left null here; subclasses must assign it before using it.
        /// </summary>
        protected ISpaceChanger _spaceChanger = null;
        public abstract TType ConverterFor { get; }
        public virtual void ToMmSpace(TObject obj, bool checkForCachedData) { }
        public virtual void ToPixelSpace(TObject obj) { }
    }
}
