/*
 * Compares property bags by their properties' values, either for a given list of names or across
 * every property in order. Whole-bag comparisons walk both property arrays side by side and match
 * names by position. In volatile-check mode they skip properties flagged volatile on either side.
 * The recursive variants descend into values that are themselves property bags, and the plain
 * variants compare values with Equals only.
 */
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag {
    public static class PropertyBagUtils {
        /// <summary>
        /// Returns false as soon as either bag lacks a named property or the two values differ; an
        /// empty name list yields true.
        /// </summary>
        public static bool ComparePropertyBags(IPropertyBag bag1, IPropertyBag bag2, string[] propertyNames, bool recursive) {
            for (var i = 0; i < propertyNames.Length; ++i) {
                if (!bag1.TryGetProperty(propertyNames[i], out var p1))
                    return false;
                if (!bag2.TryGetProperty(propertyNames[i], out var p2))
                    return false;

                if (!CompareProperties(p1, p2, false))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Order matters: bags holding the same properties in a different order compare unequal.
        /// </summary>
        public static bool ComparePropertyBags(IPropertyBag bag1, IPropertyBag bag2, bool volatileCheck) {
            if (bag1 == null) {
                return bag2 == null;
            }
            if (bag2 == null) {
                return false;
            }

            var properties1 = bag1.GetProperties();
            var properties2 = bag2.GetProperties();

            // Two cursors advance separately, skipping volatile entries on either side, and only
            // non-volatile pairs must agree in name and value; for example [a, v, b] with v
            // volatile matches [a, b].
            if (volatileCheck) {
                var i1 = 0;
                var i2 = 0;
                var count1 = properties1.Length;
                var count2 = properties2.Length;
                while (i1 < count1 && i2 < count2) {
                    if (properties1[i1].IsVolatile()) {
                        i1++;
                        continue;
                    }

                    if (properties2[i2].IsVolatile()) {
                        i2++;
                        continue;
                    }

                    if (properties1[i1].Name != properties2[i2].Name) {
                        return false;
                    }
                    if (!CompareProperties(properties1[i1], properties2[i2], true)) {
                        return false;
                    }

                    i1++;
                    i2++;
                }
                // One array can run out while the other still holds trailing volatile entries;
                // consuming them lets [a, v] equal [a], while a leftover non-volatile entry makes
                // the bags differ.
                while (i1 < count1 && properties1[i1].IsVolatile()) {
                    i1++;
                }
                while (i2 < count2 && properties2[i2].IsVolatile()) {
                    i2++;
                }
                return i1 == count1 && i2 == count2;
            }

            // Without the volatile check, lengths must match exactly before comparing pair by
            // pair.
            var count = properties1.Length;
            if (count != properties2.Length) {
                return false;
            }
            for (int i = 0; i < count; i++) {
                if (properties1[i].Name != properties2[i].Name) {
                    return false;
                }

                if (!CompareProperties(properties1[i], properties2[i], false)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same walk as ComparePropertyBags, but values go through ComparePropertiesRecursive, so
        /// nested bags are compared property by property with the same volatile setting.
        /// </summary>
        public static bool ComparePropertyBagsRecursive(IPropertyBag bag1, IPropertyBag bag2, bool volatileCheck) {
            if (bag1 == null) {
                return bag2 == null;
            }
            if (bag2 == null) {
                return false;
            }

            var properties1 = bag1.GetProperties();
            var properties2 = bag2.GetProperties();

            if (volatileCheck) {
                var i1 = 0;
                var i2 = 0;
                var count1 = properties1.Length;
                var count2 = properties2.Length;
                while (i1 < count1 && i2 < count2) {
                    if (properties1[i1].IsVolatile()) {
                        i1++;
                        continue;
                    }

                    if (properties2[i2].IsVolatile()) {
                        i2++;
                        continue;
                    }

                    if (properties1[i1].Name != properties2[i2].Name) {
                        return false;
                    }
                    if (!ComparePropertiesRecursive(properties1[i1], properties2[i2], true)) {
                        return false;
                    }

                    i1++;
                    i2++;
                }
                while (i1 < count1 && properties1[i1].IsVolatile()) {
                    i1++;
                }
                while (i2 < count2 && properties2[i2].IsVolatile()) {
                    i2++;
                }
                return i1 == count1 && i2 == count2;
            }

            var count = properties1.Length;
            if (count != properties2.Length) {
                return false;
            }
            for (int i = 0; i < count; i++) {
                if (properties1[i].Name != properties2[i].Name) {
                    return false;
                }

                if (!ComparePropertiesRecursive(properties1[i], properties2[i], false)) {
                    return false;
                }
            }
            return true;
        }

        public static bool CompareProperties(IProperty p1, IProperty p2, bool volatileCheck) {
            var v1 = p1.Value;
            var v2 = p2.Value;

            // This is reference equality, which catches identical objects and two nulls; two
            // separately boxed 3s are different references and fall through to Equals.
            if (v1 == v2) {
                return true;
            }

            // Reaching here with v1 null means v2 is not null, so the result is false.
            if (v1 == null) {
                return v2 == null;
            }

            return v1.Equals(v2);
        }

        public static bool ComparePropertiesRecursive(IProperty p1, IProperty p2, bool volatileCheck) {
            var v1 = p1.Value;
            var v2 = p2.Value;

            if (v1 == v2) {
                return true;

            }
            if (v1 == null) {
                return v2 == null;
            }

            // When the first value is a bag, the second must be one too; then their contents are
            // compared recursively, passing the volatile flag down.
            var bag1 = v1 as IPropertyBag;
            if (bag1 != null) {
                var bag2 = v2 as IPropertyBag;
                if (bag2 == null) return false;
                return ComparePropertyBagsRecursive(bag1, bag2, volatileCheck);
            }

            return v1.Equals(v2);
        }
    }
}
