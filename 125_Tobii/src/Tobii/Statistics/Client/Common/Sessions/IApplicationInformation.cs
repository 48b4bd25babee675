/*
 * Defines the name and integer version that describe an application.
 */
using System;

namespace Tobii.Statistics.Client.Common.Sessions
{
  public interface IApplicationInformation
  {
    string Name { get; }
    int Version { get; }
  }
}
