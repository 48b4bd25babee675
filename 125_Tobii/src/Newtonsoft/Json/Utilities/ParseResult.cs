/*
 * Lists the four outcomes a parse can report: none, success, overflow or invalid.
 */
namespace Newtonsoft.Json.Utilities
{
  internal enum ParseResult
  {
    None,
    Success,
    Overflow,
    Invalid,
  }
}
