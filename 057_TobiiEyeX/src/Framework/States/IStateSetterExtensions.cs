/*
 * Wraps one value at a path into a state bag and passes it to a setter's SetState. The caller
 * either gets the task back or blocks until it completes.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.Framework.States
{
    public static class IStateSetterExtensions
    {
        public static Task SetStateValueAsync<T>(this IStateSetter setter, PropertyPath path, T value)
        {
            var bag = StateBag.CreateForValue(path, value);
            return setter.SetState(bag);
        }

        public static void SetStateValue<T>(this IStateSetter setter, PropertyPath path, T value)
        {
            SetStateValueAsync(setter, path, value).Wait();
        }
    }
}
