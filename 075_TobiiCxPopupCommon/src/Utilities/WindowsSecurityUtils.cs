using System.Security.Principal;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class WindowsSecurityUtils
    {
        /// <summary>
        /// True when the process runs with administrator rights.
        /// </summary>
        public static bool IsCurrentUserAdmin
        {
            get
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
