/*
 * Validates the application name before statistics start: it must be non-empty, use only ASCII
 * letters, digits and dots, and be at most 64 characters long; each failure throws a plain
 * Exception.
 */
namespace Tobii.Statistics.Client.Common.Sessions
{
    using System;
    using System.Text.RegularExpressions;

    public static class IConfigurationExtensions
    {
        public static void Verify(this IApplicationInformation ai)
        {

            if (String.IsNullOrEmpty(ai.Name))
            {
                throw new Exception("Application.Name must not be empty.");
            }
            // The character class allows letters, digits and '.'.
            if(!Regex.IsMatch(ai.Name, @"^[a-zA-Z0-9.]+$"))
            {
                throw new Exception("Application.Name must only be chars, number and '.'");
            }
            // A name of 64 characters passes and one of 65 throws.
            if(ai.Name.Length > 64)
            {
                throw new Exception("Application name must be reasonably short.");
            }
        }
    }
}
