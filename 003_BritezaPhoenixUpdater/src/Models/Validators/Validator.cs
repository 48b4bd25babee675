/*
 * Reports whether every required path and the server URL hold non-whitespace text; the && chain
 * stops at the first blank value and only checks presence, not whether the paths exist.
 */
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Validators
{
   public class Validator : IValidator
   {
      public bool IsValid
      {
         get
         {
            return
               Paths.ApplicationPath.IsNotWhitespace() &&
               Paths.LauncherPath.IsNotWhitespace() &&
               Paths.UpdaterPath.IsNotWhitespace() &&
               Paths.DownloadFolderPath.IsNotWhitespace() &&
               Paths.ApplicationFolderPath.IsNotWhitespace() &&
               RegistryKeys.ServerUrl.IsNotWhitespace();
         }
      }
   }
}
