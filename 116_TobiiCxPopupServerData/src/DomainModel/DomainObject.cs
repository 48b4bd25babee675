using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Reflection;

namespace Tobii.Cx.Popup.Server.Data.DomainModel
{
    [DataContract]
    public class DomainObject
    {
        public DomainObject() { }
        
        /// <summary>
        /// Sets the field values in the target object (this) given the source object (given as a parameter)
        /// </summary>
        protected DomainObject(Object basedOn)
        {
            // Public instance properties of the runtime type on both sides, so properties declared
            // in a subclass are included.
            var fromProperties = basedOn.GetType().GetProperties();
            var toProperties = GetType().GetProperties();
          
            PropertyHandler.SetProperties(fromProperties, toProperties, basedOn, this);
        } 
    }

    /// <summary>
    /// Copies values between objects whose properties match by name, used to fill domain objects
    /// from entities.
    /// </summary>
    internal class PropertyHandler
    {
        /// <summary>
        /// Matching is by name only, after either side's PropertyTarget override; types are not
        /// checked, so a mismatched type makes SetValue throw. A null array on either side copies
        /// nothing.
        /// </summary>
        public static void SetProperties(PropertyInfo[] fromFields, PropertyInfo[] toFields, object fromRecord, object toRecord)
        {
            if (fromFields == null)
                return;

            if (toFields == null)
                return;

            foreach (var fromProperty in fromFields)
            {
                foreach (var toProperty in toFields)
                {
                    // If the target property has a PropertyTargetAttribute - check to see if this field is supposed to get the data from a certain field.
                    string targetPropertyName = toProperty.Name;

                    // The first PropertyTarget found replaces the property's own name when
                    // matching.
                    foreach (var attribute in toProperty.GetCustomAttributes(typeof(PropertyTargetAttribute), false))
                    {
                        if (attribute is PropertyTargetAttribute)
                        {
                            targetPropertyName = ((PropertyTargetAttribute)attribute).TargetPropertyName;
                            break;
                        }
                    }

                    string sourcePropertyName = fromProperty.Name;

                    foreach (var attribute in fromProperty.GetCustomAttributes(typeof(PropertyTargetAttribute), false))
                    {
                        if (attribute is PropertyTargetAttribute)
                        {
                            sourcePropertyName = ((PropertyTargetAttribute)attribute).TargetPropertyName;
                            break;
                        }
                    }

                    // If both properties have the same name - or respectively if this is the property we should set ...
                    if (sourcePropertyName == targetPropertyName)
                    {
                        // .. if it is possible - set the value in the model object
                        if (toProperty.CanWrite && fromProperty.CanRead)
                            toProperty.SetValue(toRecord, fromProperty.GetValue(fromRecord, null), null);

                        // Only the first target with a matching name is set for each source
                        // property; later duplicates are skipped.
                        break; // Break the internal loop and continue.
                    }
                }
            }
        }
    }

    /// <summary>
    /// Names the property on the other object whose value this one exchanges with.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PropertyTargetAttribute : System.Attribute
    {
        public readonly string TargetPropertyName;

        public PropertyTargetAttribute(string targetPropertyName)
        {
            TargetPropertyName = targetPropertyName;
        }
    }
}
