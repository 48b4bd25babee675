using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Helpers;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
    /// <summary>
    /// Defines validate abilities for validation worker classes.
    /// </summary>
    internal interface IValidationWorker
    {
        /// <summary>
        /// Checks the validation prerequisites are fulfilled.
        /// </summary>
        /// <returns>True, if validation prerequisites are fulfilled, otherwise false.</returns>
        bool CheckValidationPrerequisite();

        /// <summary>
        /// Validate version of local installed application.
        /// </summary>
        /// <returns>True, if local and installer version are equal, otherwise false.</returns>
        bool Validate();
    }
}
