/*
 * Defines a network abstraction: an availability flag, plus posting a string or bytes to a Uri.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface INetworkService
  {
    bool IsNetworkAvailable { get; }

    string PostString(Uri callurl, string jsonpayload);
    byte[] PostBytes(Uri uri, byte[] data);
  }
}
