using System;
using System.Linq.Expressions;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public static class SettingsRootExtensions
    {
        /// <summary>
        ///     Registers a callback for when the value of a setting has been changed.
        /// </summary>
        /// <typeparam name="TSettings">Type of root settings</typeparam>
        /// <typeparam name="TResult">Type of setting to listen on</typeparam>
        /// <param name="settings">Root settings</param>
        /// <param name="property">The setting to register callback for</param>
        /// <param name="action">The callback itself</param>
        public static void RegisterForChangeOf<TSettings, TResult>(this TSettings settings, Expression<Func<TSettings, TResult>> property, Action action) where TSettings : ISettingsRoot
        {
            // Assumes the root derives from SettingsRoot. Any other ISettingsRoot makes r null and
            // the next call throw.
            var r = settings as SettingsRoot;
            var typeAndPropertyName = GetTypeAndPropertyNameFromSettingExpression(property);
            r.RegisterForChangeOf(typeAndPropertyName.Item1, typeAndPropertyName.Item2, action);
        }

        /// <summary>
        ///     Unregisters a previously registered callback.
        /// </summary>
        /// <typeparam name="TSettings">Type of root settings</typeparam>
        /// <typeparam name="TResult">Type of setting to listen on</typeparam>
        /// <param name="settings">Root settings</param>
        /// <param name="property">The setting to unregister callback for</param>
        /// <param name="action">The callback itself</param>
        public static void UnregisterForChangeOf<TSettings, TResult>(this TSettings settings, Expression<Func<TSettings, TResult>> property, Action action) where TSettings : ISettingsRoot
        {
            var r = settings as SettingsRoot;
            var typeAndPropertyName = GetTypeAndPropertyNameFromSettingExpression(property);
            r.UnregisterForChangeOf(typeAndPropertyName.Item1, typeAndPropertyName.Item2, action);
        }

        /// <summary>
        ///     Checks if the value of a setting is the default value.
        /// </summary>
        /// <typeparam name="TSettings">Type of root settings</typeparam>
        /// <typeparam name="TResult">Type of setting to check</typeparam>
        /// <param name="settings">Root settings</param>
        /// <param name="property">The setting to check</param>
        /// <returns>True if setting is default, otherwise false</returns>
        public static bool IsDefault<TSettings, TResult>(this TSettings settings, Expression<Func<TSettings, TResult>> property) where TSettings : ISettingsRoot
        {
            var r = settings as SettingsRoot;
            var typeAndPropertyName = GetTypeAndPropertyNameFromSettingExpression(property);
            return r.IsDefaultValue(typeAndPropertyName.Item1, typeAndPropertyName.Item2);
        }

        /// <summary>
        /// Only a direct member access works, such as s =&gt; s.A.B. A body wrapped in a
        /// conversion, as for a value type boxed to object, makes memberExpression null.
        /// DeclaringType is the class that declares the property, which becomes the containing type
        /// used for the key lookup.
        /// </summary>
        private static Tuple<Type, string> GetTypeAndPropertyNameFromSettingExpression<TSettings, TResult>(Expression<Func<TSettings, TResult>> property) where TSettings : ISettingsRoot
        {
            var memberExpression = property.Body as MemberExpression;
            var type = memberExpression.Member.DeclaringType;
            var name = memberExpression.Member.Name;
            return new Tuple<Type, string>(type, name);
        }
    }
}
