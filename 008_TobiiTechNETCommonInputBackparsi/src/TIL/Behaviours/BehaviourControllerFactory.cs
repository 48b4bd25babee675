/*
 * Creates a controller by naming convention. The settings object's full type name with "Settings"
 * removed is looked up in the assembly defining BehaviourControllerSettingsBase, then instantiated
 * with the settings as its sole constructor argument.
 */
using System;
using System.Reflection;

using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours
{
    public class BehaviourControllerFactory
        : IBehaviourControllerFactory
    {
        public BehaviourControllerBase CreateController(BehaviourControllerSettingsBase behaviourControllerSettingsBase)
        {
            var behaviourControllerSettingsBaseTypeName = behaviourControllerSettingsBase.GetType().FullName;
            var assembly = typeof(BehaviourControllerSettingsBase).Assembly;

            // Example: ToggleBehaviourControllerSettings becomes ToggleBehaviourController. Every
            // occurrence of "Settings" in the full name is removed.
            var behaviourControllerBaseTypeName = behaviourControllerSettingsBaseTypeName.Replace("Settings", "");
            // If no type matches, GetType returns null and Activator.CreateInstance throws.
            var behaviourControllerBaseType = assembly.GetType(behaviourControllerBaseTypeName);
            return (BehaviourControllerBase)Activator.CreateInstance(behaviourControllerBaseType, behaviourControllerSettingsBase);
        }
    }
}
