/*
 * Triggers take an InputHistory and return whether they fire; Name is not a DataMember, so it is
 * not serialised.
 */
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    [DataContract(Namespace = "Tobii", Name = "InputTriggerBase")]
    public abstract class InputTriggerBase
    {
        public abstract bool Update(InputHistory inputHistory);
        public string Name { get; protected set; }
    }
}
