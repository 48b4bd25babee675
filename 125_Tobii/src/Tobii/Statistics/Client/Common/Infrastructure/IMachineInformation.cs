/*
 * Defines a source for a Guid that identifies the machine.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface IMachineInformation
  {
    Guid MachineID { get; }
  }
}
