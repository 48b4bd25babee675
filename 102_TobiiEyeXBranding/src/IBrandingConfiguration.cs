using System;
using System.Collections.Generic;

using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Interaction.Settings.Branding;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;

namespace Tobii.EyeX.Branding
{
    /// <summary>
    /// <para>
    /// An object responsible for retrieving branding configuration information.
    /// </para>
    /// <para>
    /// This object is used by settings initializer to adapt the configuration of EyeX to branding specific requirements.
    /// You are required to implement this interface if you want to customize EyeX.
    /// Otherwise, you do not need to implement it.
    /// </para>
    /// </summary>
    public interface IBrandingConfiguration
    {
        /// <summary>
        /// <para>
        /// Initialize the branding configuration information provider with the specified context.
        /// </para>
        /// <para>
        /// EyeX will call this method once to give the branding configuration an opportunity to initialize itself with the provided context.
        /// </para>
        /// </summary>
        /// <param name="context">A branding context.</param>
        void Initialize(IBrandingContext context);

        /// <summary>
        /// <para>
        /// Returns the setting value defaults provided by the branding.
        /// EyeX will not modify the setting values if they already have been set through a branding, a named profile, or the app itself.
        /// </para>
        /// <para>
        /// EyeX will call this method once, after the instance has been initialized through the <see cref="Initialize"/> method.
        /// </para>
        /// </summary>
        /// <returns>An array of <see cref="ISettingValue"/> objects representing the default values.</returns>
        ISettingValue[] GetSettingDefaults();

        /// <summary>
        /// <para>
        /// Returns an array of modules and features that are supported by the branding.
        /// EyeX will enable the specified modules and features if they have not been disabled by a branding, a named profile, or the app itself.
        /// </para>
        /// <para>
        /// EyeX will call this method once, after the instance has been initialized through the <see cref="Initialize"/> method.
        /// </para>
        /// <para>
        /// The following modules and features are defined by the system:
        /// [<see cref="Tobii.EyeX.Interaction.Settings.Module.IGeneralModule"/>, <see cref="Tobii.EyeX.Interaction.Settings.Module.IInteractionModule"/> (<see cref="Tobii.EyeX.Interaction.Settings.InteractionFeature.IFixationFeature"/>, <see cref="Tobii.EyeX.Interaction.Settings.InteractionFeature.IGazePointFeature"/> and <see cref="Tobii.EyeX.Interaction.Settings.InteractionFeature.IMouseFeature"/>), and <see cref="Tobii.EyeX.Interaction.Settings.Module.IUserPresenceModule"/>].
        /// </para>
        /// </summary>
        /// <returns>
        /// An array of the <see cref="System.Type"/> identity of the objects representing modules and features supported by the branding.
        /// If an empty list is returned, all modules and features are supported by the branding (unless they are disabled by the settings profiles or the app itself).
        /// </returns>
        Type[] GetAvailableModulesAndFeatures();

        /// <summary>
        /// Returns the dictionary of constraints for each module or feature.
        /// </summary>
        /// <returns>A dictionary with a key for each module/feature type, and a list of constraints for each key. Return any empty dictionary if no constraints apply.</returns>
        IDictionary<Type, IList<IConstraint>> GetConstraintsForModulesAndFeatures();
    }
}
