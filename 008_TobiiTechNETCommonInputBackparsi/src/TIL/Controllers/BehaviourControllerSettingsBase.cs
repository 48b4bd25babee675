/*
 * Empty data-contract base type from which concrete controller settings, such as the hold
 * settings, derive.
 */
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers
{
    [DataContract(Namespace = "Tobii", Name = "BehaviourControllerSettingsBase")]
    public abstract class BehaviourControllerSettingsBase
    {
        protected BehaviourControllerSettingsBase()
        {
        }
    }
}
