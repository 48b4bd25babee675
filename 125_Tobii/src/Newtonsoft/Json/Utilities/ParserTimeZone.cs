/*
 * Lists the time-zone cases a parser distinguishes: unspecified, UTC, or a local offset either
 * side.
 */
namespace Newtonsoft.Json.Utilities
{
  internal enum ParserTimeZone
  {
    Unspecified,
    Utc,
    LocalWestOfUtc,
    LocalEastOfUtc,
  }
}
