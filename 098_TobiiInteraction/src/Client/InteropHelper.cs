/*
 * Turns Core Engine result codes into a bool or an exception: any code other than Ok throws
 * InteractionApiException, unless the caller listed it as a code that should return false instead.
 */
using System.Diagnostics;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Client
{
    // ReSharper disable once InconsistentNaming
    public static class InteropHelper
    {
        [DebuggerStepThrough]
        public static bool Validate(this ResultCode result)
        {
            if (result != ResultCode.Ok)
                ThrowException(result);
            // This is only reached for Ok, so this overload never returns false.
            return true;
        }

        [DebuggerStepThrough]
        public static bool Validate(this ResultCode result, ResultCode falseResult)
        {
            return result == falseResult ? false : Validate(result);
        }

        [DebuggerStepThrough]
        public static bool Validate(this ResultCode result, params ResultCode[] falseResults)
        {
            // With an empty array, this acts like the single-argument Validate.
            for (var i = 0; i < falseResults.Length; ++i)
                if (falseResults[i] == result)
                    return false;
            return Validate(result);
        }

        [DebuggerStepThrough]
        public static void ThrowException(ResultCode result)
        {
            throw new InteractionApiException(result);
        }
    }
}
