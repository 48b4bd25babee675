/*
 * Names the two kinds passed as the priority when adding interaction event interceptors.
 */
namespace Tobii.EyeX.Interaction.Core
{
  public enum InteractionEventInterceptorType
  {
    Consumer,
    EventScanner
  }
}
