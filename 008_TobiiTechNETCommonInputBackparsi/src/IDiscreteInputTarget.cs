/*
 * Contract for a target that is handed the whole InputHistory to update itself from.
 */
namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public interface IDiscreteInputTarget
    {
        void Update(InputHistory inputHistory);
    }
}
