using System.Threading.Tasks;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.Framework.States
{
    public static class IStateGetterExtensions
    {
        /// <summary>
        /// Tries to retrieve the state value at the path <param name="pathToStateValue"> pathToStateValue</param> as type <typeparamref name="T"/>
        /// from the <see cref="IStateBag"/> represented by <paramref name="getter"/>. <br></br>
        /// Returns a task which on completion contains the desired value.
        /// If the state value is not found, the task throws <see cref="StateNotFoundException"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="getter"></param>
        /// <param name="pathToStateValue"> Path to the desired state value.</param>
        /// <returns>A task containing the desired state value.</returns>
        /// <exception cref="StateNotFoundException">Thrown if the state value pointed to by pathToStateValue is not found.</exception>
        public static Task<T> GetStateValueAsync<T>(this IStateGetter getter, PropertyPath pathToStateValue)
        {
            // A null bag from the getter is reported as StateNotFoundException. Errors reach
            // callers through the task, wrapped in AggregateException.
            return getter.GetState(pathToStateValue).ContinueWith(bag =>
            {
                if (bag.Result == null)
                {
                    throw new StateNotFoundException(pathToStateValue);
                }
                return bag.Result.GetValue<T>(pathToStateValue);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Tries to retrieve the state value at the path <param name="pathToStateValue"> pathToStateValue</param> as type <typeparamref name="T"/> 
        /// from the <see cref="IStateBag"/> represented by <paramref name="getter"/>. <br></br>
        /// Returns the retrieved value, or the fallback value <paramref name="fallback"/> if no value is found at the path <param name="pathToStateValue">pathToStateValue</param>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="getter"></param>
        /// <param name="pathToStateValue"></param>
        /// <param name="fallback"></param>
        /// <returns>The found state value at path <paramref name="pathToStateValue"/>, or the fallback value.</returns>
        public static T GetStateValueOrFallback<T>(this IStateGetter getter, PropertyPath pathToStateValue, T fallback)
        {
            // This blocks on the task. A faulted GetState task throws AggregateException here
            // instead of returning the fallback.
            var bag = getter.GetState(pathToStateValue).Result;
            if (bag != null && bag.TryGetValue<T>(out var value, pathToStateValue))
            {
                return value;
            }
            return fallback;
        }

        /// <summary>
        /// Tries to retrieve the state value at the path <param name="pathToStateValue"> pathToStateValue</param> as type <typeparamref name="T"/>
        /// from the <see cref="IStateBag"/> represented by <paramref name="getter"/>. <br></br>
        /// Returns the retrieved value, or the default value for type <typeparamref name="T"/> if no value is found at the path <param name="pathToStateValue">pathToStateValue</param>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="getter"></param>
        /// <param name="pathToStateValue"></param>
        /// <returns>The found state value at path <paramref name="pathToStateValue"/>, or the default value for type <typeparamref name="T"/>.</returns>
        public static T GetStateValueOrDefault<T>(this IStateGetter getter, PropertyPath pathToStateValue)
        {
            return getter.GetStateValueOrFallback(pathToStateValue, default(T));
        }

        /// <summary>
        /// Tries to retrieve the state value at the path <param name="pathToStateValue"> pathToStateValue</param> as type <typeparamref name="T"/>
        /// from the <see cref="IStateBag"/> represented by <paramref name="getter"/>.<br></br>
        /// Returns if a state value is found at the path <param name="pathToStateValue">pathToStateValue</param>, and the retrieved value in its <paramref name="value"/> out parameter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="getter"></param>
        /// <param name="value"></param>
        /// <param name="pathToStateValue"></param>
        /// <returns></returns>
        public static bool TryGetStateValue<T>(this IStateGetter getter, out T value, PropertyPath pathToStateValue)
        {
            // This blocks on the task, and a faulted task throws instead of returning false.
            var bag = getter.GetState(pathToStateValue).Result;
            if (bag != null)
            {
                return bag.TryGetValue(out value, pathToStateValue);
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Tries to retrieve the state value at the path <param name="pathToStateValue"> pathToStateValue</param> as type <typeparamref name="T"/>
        /// from the <see cref="IStateBag"/> represented by <paramref name="getter"/>. <br></br>
        /// 
        /// This method will block until the
        /// <see cref="Task"/> has completed.
        /// If the state value is not found, a <see cref="StateNotFoundException"/> is thrown.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="getter"></param>
        /// <param name="pathToStateValue"></param>
        /// <exception cref="StateNotFoundException">Thrown if the state value pointed to by pathToStateValue is not found.</exception>
        /// <returns></returns>
        public static T GetStateValue<T>(this IStateGetter getter, PropertyPath pathToStateValue)
        {
            // This blocks, and a missing value is thrown as a plain StateNotFoundException.
            try
            {
                return getter.GetStateValueAsync<T>(pathToStateValue).Result;
            }
            catch (System.AggregateException ex)
            {
                var notFound = ex.Flatten().InnerException as StateNotFoundException;
                if (notFound != null)
                {
                    throw notFound;
                }
                throw;
            }
        }
    }


}
