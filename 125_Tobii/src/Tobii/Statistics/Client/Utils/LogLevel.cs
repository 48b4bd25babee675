/*
 * Orders log severities by value from ALL (0) up to ERROR (4), with OFF at 666 above them all.
 */
using System.Runtime.CompilerServices;

namespace Tobii.Statistics.Client.Utils
{
  public enum LogLevel
  {
    ALL = 0,
    DEBUG = 1,
    INFO = 2,
    WARNING = 3,
    ERROR = 4,
    OFF = 666
  }
}
