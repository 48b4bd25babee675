/*
 * Supplies completed-task change hooks, so this store keeps state in memory and does nothing more
 * when it changes.
 */
using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States
{
  public class SimpleInMemoryStateStore : MemoryCachedSimpleStateStoreBase
  {
    public SimpleInMemoryStateStore(IStateResetter resetTarget, bool hasDefaults) : base(resetTarget, hasDefaults)
    {
    }

    protected override Task OnStoreChanged()
    {
      return Task.FromResult(0);
    }

    protected override Task OnDefaultStoreChanged()
    {
      return Task.FromResult(0);
    }
  }
}
