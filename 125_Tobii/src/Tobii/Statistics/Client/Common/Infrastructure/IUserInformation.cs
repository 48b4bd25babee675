/*
 * Defines a source for a Guid that identifies the user.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public interface IUserInformation
  {
    Guid UserID { get; }
  }
}
