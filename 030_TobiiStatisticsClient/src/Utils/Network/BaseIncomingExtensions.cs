/*
 * Prints a server response: "Ok." for an Ok status, otherwise the raw JSON for diagnosis.
 */
using System;

namespace Tobii.Statistics.Client.Utils.Network
{
    public static class BaseIncomingExtensions
    {
        public static void Print(this BaseIncoming incoming)
        {
            Console.WriteLine(incoming.Status == BaseIncoming.IncomingStatus.Ok ? "Ok." : incoming.RawJSONString);
        }
    }
}
