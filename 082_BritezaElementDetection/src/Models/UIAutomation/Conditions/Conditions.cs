using System.Linq;
using Interop.UIAutomationClient;
using Briteza.ElementDetection.Models.UIAutomation.Client;
using Briteza.ElementDetection.Models.UIAutomation.Element;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Utils;
using Briteza.ElementDetection.Utils.Extensions;
using PropertyConditionFlags = Briteza.ElementDetection.Models.UIAutomation.Mapping.PropertyConditionFlags;

namespace Briteza.ElementDetection.Models.UIAutomation.Conditions
{
    /// <summary>
    /// Static factory for search conditions built on the shared AutomationClient instance, so the
    /// first call here creates that client.
    /// </summary>
    public static class Conditions
    {
        /// <summary>
        /// Cached after the first call to True(), so every caller shares one instance; the lazy
        /// fill is not guarded against concurrent first calls.
        /// </summary>
        private static ICondition _trueCondition;
        private static ICondition _falseCondition;

        /// <summary>
        /// Creates a condition that is the result of combining two or more AND conditions. To be true, the condition must include 
        /// all of the values of the specified array.
        /// Each condition in the array must be a unique instance of the class that implements IUIAutomationCondition; no condition can 
        /// appear more than once in the array.
        /// </summary>
        public static ICondition And(params ICondition[] conditions)
        {
            // A null array falls back to the shared true condition, so And() with null matches
            // every element. An empty array still reaches the native call.
            if (conditions != null)
            {
                // A null entry in the array throws here when the array is materialised, before any
                // native call is made.
                var nativeConditions = conditions.Select(condition => condition.NativeCondition);
                return new Condition(NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation.CreateAndConditionFromArray(nativeConditions.ToArray())));
            }

            // Returning True() keeps a null input from narrowing a search.
            return True();
        }

        /// <summary>
        /// Creates a condition that is the result of combining two or more OR conditions. To be true, the condition must include one of 
        /// the values of the specified array. 
        /// Each condition in the array must be a unique instance of the class that implements IUIAutomationCondition; no condition can 
        /// appear more than once in the array.
        /// </summary>
        /// <param name="conditions">The conditions to combine with an OR condition.</param>
        public static ICondition Or(params ICondition[] conditions)
        {
            // Same null fallback as And: a null array yields the true condition, which matches
            // everything, not nothing.
            if (conditions != null)
            {
                var nativeConditions = conditions.Select(condition => condition.NativeCondition);
                return new Condition(NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation.CreateOrConditionFromArray(nativeConditions.ToArray())));
            }

            // Returning True() means a null OR list widens the search to every element.
            return True();
        }

        /// <summary>
        /// Creates a condition by negating another condition.
        /// To be true, the negated condition must be false. 
        /// </summary> 
        public static ICondition Not(ICondition condition)
        {
            // Unlike And and Or, a null input gives null rather than a true or false condition, so
            // callers must check the result.
            if (condition != null)
            {
                return new Condition(NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation.CreateNotCondition(condition.NativeCondition)));
            }

            return null;
        }

        /// <summary>
        /// Creates a condition that is true when a specified property matches a specified value.
        /// </summary>
        /// <param name="propertyId">The identifier of the property.</param>
        /// <param name="value">The value of the specified property.</param>
        public static ICondition Property(int propertyId, object value, PropertyConditionFlags flags)
        {
            // The flags go through ToNative so that the local enum values are mapped onto the
            // native flag type.
            return new Condition(NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation.CreatePropertyConditionEx(propertyId, value, flags.ToNative())));
        }

        public static ICondition Property(ControlType controlType)
        {
            // 30003 is the property identifier passed for the control type; the enum value is cast
            // to int because the native condition compares against an integer.
            return Property(30003, (int)controlType, PropertyConditionFlags.None);
        }

        public static ICondition All(params ControlType[] controlTypes)
        {
            // An element has only one control type, so All with two or more distinct types matches
            // nothing; Any is the usual choice.
            return And(controlTypes.Select(Property).ToArray());
        }

        public static ICondition Any(params ControlType[] controlTypes)
        {
            // Each control type becomes one property condition, and the conditions are ORed
            // together.
            return Or(controlTypes.Select(Property).ToArray());
        }

        /// <summary>
        /// Creates a condition that is always true.
        /// </summary>
        public static ICondition True() => _trueCondition ??
                                           (_trueCondition = new Condition(
                                               NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation
                                                   .CreateTrueCondition())));

        /// <summary>
        /// Creates a condition that is always false.
        /// </summary>
        public static ICondition False() => _falseCondition ??
                                            (_falseCondition = new Condition(
                                                NativeActionHelper.Invoke(() => AutomationClient.Instance.NativeAutomation
                                                    .CreateFalseCondition())));
    }
}
