/*
 * Exception with only a parameterless constructor and no custom message.
 */
namespace Tobii.EyeX.Foundation
{
  using System;

  public class ClientNotConnectedException : Exception 
  {
    public ClientNotConnectedException() : base() {}
  }
}
