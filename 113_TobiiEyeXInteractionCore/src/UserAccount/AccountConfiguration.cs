/*
 * Reports whether the machine's updater registry entry names the beta interaction account.
 */
using System;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.UserAccount
{
    public static class AccountConfiguration
    {
        private const string AccountRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Tobii\TobiiUpdater";

        public static bool IsInteractionBeta()
        {
            // A missing key or value, or a value that is not a string, yields null and so false.
            var userAccountTobii = Registry.GetValue(AccountRegKey, "Account", null) as string;
            if (userAccountTobii == null)
            {
                return false;
            }

            return userAccountTobii.Equals("interactionbeta", StringComparison.OrdinalIgnoreCase);
        }
    }
}
