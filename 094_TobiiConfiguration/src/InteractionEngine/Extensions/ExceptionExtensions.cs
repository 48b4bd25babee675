using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Configuration.InteractionEngine.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Checks the exception and its inner exception for an <see cref="InteractionApiException"/>
        /// and tries to extract the result code holding that exception.
        /// If no  <see cref="InteractionApiException"/> is found the method returns false and resultCode is set to <see cref="ResultCode.Unknown"/>.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        public static bool TryGetInteractionApiResultcode(this Exception exception, out ResultCode resultCode)
        {
            // Assume the worst
            resultCode = ResultCode.Unknown;

            // Looks only one level deep: the exception itself or its direct inner exception. A
            // null exception gives false.
            var greedyInnerException = exception as InteractionApiException ?? exception?.InnerException as InteractionApiException;

            if (greedyInnerException != null)
            {
                // On success the code is taken from the exception; otherwise the UnknownFatalError
                // set above remains.
                resultCode = greedyInnerException.Result;
                return true;
            }

            return false;
        }
    }
}
