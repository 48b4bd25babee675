using System;
using System.Text.RegularExpressions;


namespace Tobii.Statistics.Client.Common.Sessions
{
    public static class IConfigurationExtensions
    {
        /// <summary>
        /// Verify that this configuration contain sane values.
        /// </summary>
        /// <param name="ai">configuration to check</param>
        public static void Verify(this IApplicationInformation ai)
        {
            if (string.IsNullOrEmpty(ai.Name))
                throw new Exception("Application.Name must not be empty.");
            // Inside the character class, "." matches only a literal dot.
            if (!Regex.IsMatch(ai.Name, @"^[a-zA-Z0-9.]+$"))
                throw new Exception("Application.Name must only be chars, number and '.'");
            // Example: 64 characters pass and 65 throw.
            if (ai.Name.Length > 64)
                throw new Exception("Application name must be reasonably short.");
        }

    }
}
