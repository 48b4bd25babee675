/*
 * Wraps one reflected member with a display name, its attributes keyed by attribute type, and
 * boxed getter and setter delegates. Initialize sets Model and MemberInfo before FindName reads
 * them, then fills the attribute tables and calls OnInitialize so subclasses can build Getter,
 * Setter and IsBaggable. CreateGetter and CreateSetter look up a private generic template by name
 * and close it over the declaring and value types, producing typed delegates wrapped in
 * object-taking lambdas. ResolveIsBaggable decides, recursing into collection item types, whether
 * a type should be inspected further.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Common.Reflection
{
    public abstract class ExtendedMemberInfo
    {
        public IReflectionModel Model;
        public MemberInfo MemberInfo;
        public string Name;
        public Dictionary<Type, Attribute> Attributes;
        public object[] AttributeValues;
        // if member type is collection, then inspect collection item type(s), otherwise inspect member type
        public bool IsBaggable;
        public Func<object, object> Getter;
        public Action<object, object> Setter;

        public void Initialize(MemberInfo memberInfo, IReflectionModel model)
        {
            Model = model;
            MemberInfo = memberInfo;
            Name = FindName();
            // ToDictionary keyed by attribute type throws ArgumentException if two attributes of
            // the same type are returned for the member.
            Attributes = memberInfo.GetAttributes(true).ToDictionary(attr => attr.GetType());
            AttributeValues = Attributes.Values.ToArray();

            // Runs last so overrides can already read Name, Attributes and AttributeValues.
            OnInitialize();
        }

        protected virtual void OnInitialize() {}

        protected Func<object, object> CreateGetter(MethodInfo methodInfo)
        {
            // A null accessor still yields a delegate; it throws InvalidOperationException only
            // when called, not here.
            return methodInfo == null
                ? obj => { throw new InvalidOperationException("No getter!"); }
                : (Func<object, object>)(
                    typeof(ExtendedMemberInfo)
                        .GetMethod("CreateGetterTemplate", BindingFlags.Instance | BindingFlags.NonPublic)
                        .MakeGenericMethod(methodInfo.ReflectedType, methodInfo.ReturnType)
                        .Invoke(this, new object[] { methodInfo }));
        }

        protected Func<object, object> CreateGetterTemplate<TObject, TValue>(MethodInfo methodInfo)
        {
            // An open delegate over a struct instance method takes the instance by ref, so RefFunc
            // is used; the boxed object is unboxed into a local copy that the getter reads.
            if (methodInfo.ReflectedType.IsValueType)
            {
                var func = (RefFunc<TObject, TValue>)Delegate.CreateDelegate(typeof(RefFunc<TObject, TValue>), methodInfo);
                return obj =>
                {
                    TObject value = (TObject)obj;
                    return func(ref value);
                };
            }
            else
            {
                var func = (Func<TObject, TValue>)Delegate.CreateDelegate(typeof(Func<TObject, TValue>), methodInfo);
                return obj => func((TObject)obj);
            }
        }

        protected Action<object, object> CreateSetter(MethodInfo methodInfo)
        {
            return methodInfo == null
                ? (obj, value) => { throw new InvalidOperationException("No setter!"); }
                : (Action<object, object>)(
                    typeof(ExtendedMemberInfo)
                        .GetMethod("CreateSetterTemplate", BindingFlags.Instance | BindingFlags.NonPublic)
                        .MakeGenericMethod(methodInfo.ReflectedType, methodInfo.GetParameters().First().ParameterType)
                        .Invoke(this, new object[] { methodInfo }));
        }

        protected Action<object, object> CreateSetterTemplate<TObject, TValue>(MethodInfo methodInfo)
        {
            // For value-type owners the returned setter ignores both arguments, so assignments
            // have no effect.
            if (methodInfo.ReflectedType.IsValueType)
            {
                return (a, b) => { };
            }

            var action = (Action<TObject, TValue>)Delegate.CreateDelegate(typeof(Action<TObject, TValue>), methodInfo);
            // Lets an int stand in for a bool: nonzero becomes true, so 2 sets true and 0 sets
            // false.
            if (typeof(TValue) == typeof(bool))
                return (obj, value) => {
                    if (value is int) {
                        action((TObject)obj, (TValue)(object)((int)value != 0));
                    }
                    else {
                        action((TObject)obj, (TValue)value);
                    }
                };
            // A boxed int cannot be unboxed straight to double, so it is widened first, for
            // example 3 becomes 3.0.
            if (typeof(TValue) == typeof(double))
                return (obj, value) =>
                {
                    if (value is int) {
                        action((TObject)obj, (TValue)(object)(double)(int)value);
                    }
                    else {
                        action((TObject)obj, (TValue)value);
                    }
                };
            // A string is read as base64 and decoded to bytes; a string that is not valid base64
            // makes FromBase64String throw FormatException.
            if (typeof(TValue) == typeof(byte[]))
                return (obj, value) => {
                    if (value is string stringValue)
                    {
                        action((TObject)obj, (TValue)(object)Convert.FromBase64String(stringValue));
                    }
                    else {
                        action((TObject)obj, (TValue)value);
                    }
                };
            // Any other value is cast directly, so a boxed value of a different type throws
            // InvalidCastException.
            return (obj, value) => action((TObject)obj, (TValue)value);
        }

        private string FindName()
        {
            // A ReflectingPropertyNameAttribute on the member takes precedence over
            // GetNameFromMemberInfo.
            if (MemberInfo.TryGetAttribute<ReflectingPropertyNameAttribute>(out var nameAttribute, true))
            {
                return nameAttribute.Value;
            }

            return GetNameFromMemberInfo();
        }

        protected virtual string GetNameFromMemberInfo()
        {
            return MemberInfo.Name;
        }

        /// <summary>
        /// Property bags, primitives, enums, strings and DateTime are not baggable; any other
        /// non-enumerable type is.
        /// </summary>
        protected bool ResolveIsBaggable(Type type)
        {
            if (type.Is<IPropertyBag>())
            {
                return false;
            }

            if (type.IsPrimitive)
            {
                return false;
            }

            if (type.IsEnum)
            {
                return false;
            }

            if (type.Is<string>())
            {
                return false;
            }

            if (type.Is<DateTime>())
            {
                return false;
            }

            if (type.Is<IEnumerable>())
            {
                Type baseType;
                // An array is judged by its element type, so int[][] recurses to int[], then to
                // int, and gives false.
                if (type.IsArray)
                {
                    baseType = type.GetElementType();
                }
                else
                {
                    var interfaces = new List<Type>();
                    interfaces.AddRange(type.GetInterfaces());
                    // GetInterfaces on an interface type omits the type itself, so IEnumerable<T>
                    // used directly must be added here to be found.
                    if (type.IsInterface)
                    {
                        interfaces.Add(type);
                    }
                
                    var enumerableType = interfaces.FirstOrDefault(x => (x.IsGenericType ? x.GetGenericTypeDefinition() : null) == typeof(IEnumerable<>));
                    // A collection exposing no IEnumerable<T> has no known item type and is
                    // treated as baggable.
                    if (enumerableType == null)
                    {
                        return true;
                    }

                    baseType = enumerableType.GetGenericArguments().First();
                }

                // For example List<int> resolves to int, which is primitive, so the result is
                // false.
                return ResolveIsBaggable(baseType);
            }

            return true;
        }

        protected delegate TValue RefFunc<TStruct, TValue>(ref TStruct obj);
    }

    public abstract class ExtendedMemberInfo<TMemberInfo> : ExtendedMemberInfo where TMemberInfo : MemberInfo
    {
        /// <summary>
        /// Hides the base field with a typed view; the cast throws InvalidCastException if the
        /// stored member is not a TMemberInfo.
        /// </summary>
        public new TMemberInfo MemberInfo => (TMemberInfo)base.MemberInfo;
    }
}
