/*
 * Packs an integration id and an IntegrationType into one key separated by '$', and splits such
 * keys back apart; for example, "Ok" with Button gives "Ok$Button".
 */
using System;

namespace Tobii.EyeTracking.Integration.Framework.IntegrationId.Extensions
{
    public static class IntegrationIdExtensions
    {
        private const char Delimitier = '$';

        public static string AppendIntegrationType(this string integrationId, IntegrationType type)
        {
            return $"{integrationId}{Delimitier}{type.ToString()}";
        }

        public static IntegrationType GetIntegrationType(this string fullIntegrationId)
        {
            // The key is split at the first '$'. So "a$b$Button" yields id "a" and type Unknown,
            // because "b$Button" does not parse. A key with no delimiter also gives Unknown.
            var delimiterPosition = fullIntegrationId.IndexOf(Delimitier);

            if (delimiterPosition < 0)
            {
                return IntegrationType.Unknown;
            }


            return Enum.TryParse(fullIntegrationId.Substring(delimiterPosition + 1), out IntegrationType integrationType) 
                ? integrationType : IntegrationType.Unknown;
        }

        public static string GetIntegrationId(this string fullIntegrationId)
        {
            var delimiterPosition = fullIntegrationId.IndexOf(Delimitier);

            if (delimiterPosition >= 0)
            {
                return fullIntegrationId.Substring(0, delimiterPosition);
            }

            return fullIntegrationId;
        }
    }
}
