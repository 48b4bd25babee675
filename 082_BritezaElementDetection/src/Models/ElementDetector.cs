/*
 * Turns calls on the shared AutomationClient.Instance into IElement results: the desktop root, the
 * element at a window handle, the element at a screen point, or a search beneath a root element.
 * Each native result is wrapped in a new Element. The constructor sets event coalescing and a
 * 5-second transaction timeout on that shared instance, so creating any detector changes those
 * settings for every user of the client. Each method logs its call first. The async variants await
 * the client's async calls, except FindAsync, which runs the synchronous Find on the thread pool,
 * logs any exception and rethrows it after the await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Briteza.ElementDetection.Models.UIAutomation.Client;
using Briteza.ElementDetection.Models.UIAutomation.Element;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using Briteza.ElementDetection.Utils.Logging;

// ReSharper disable once CheckNamespace
namespace Briteza.ElementDetection.Models
{
  public class ElementDetector : IElementDetector
  {
    #region Fields (private const)

    private const string ClassId = "ElementDetector";

    #endregion

    #region CTor

    public ElementDetector()
    {
      ///////////////
      // set default behavior for native automation
      ///////////////
      AutomationClient.Instance.CoalesceEvents = CoalesceEventsOptions.Enabled;
      // Both settings are written to the process-wide singleton on every construction, so they
      // stay in force after this detector is gone.
      AutomationClient.Instance.TransactionTimeout = TimeSpan.FromSeconds(5);

      Logger.Debug(ClassId, null, ".ctor");
    }

    #endregion

    /// <see cref="IElementDetector"/>
    public IElement GetDesktop()
    {
      Logger.Info(ClassId, null,
        $"{nameof(GetDesktop)}");

      /////////////
      // get Desktop element
      /////////////
      return new Element(AutomationClient.Instance.GetRootElement());
    }

    /// <see cref="IElementDetector"/>
    public async Task<IElement> GetDesktopAsync()
    {
      Logger.Info(ClassId, null, 
        $"{nameof(GetDesktopAsync)}");

      /////////////
      // get Desktop element
      /////////////
      return new Element(await AutomationClient.Instance.GetRootElementAsync().ConfigureAwait(false));
    }

    /// <see cref="IElementDetector"/>
    public IElement FromHandle(IntPtr handle)
    {
      Logger.Info(ClassId,
        $"Handle=[{handle}]", 
        $"{nameof(FromHandle)}");

      /////////////
      // get element from handle
      /////////////
      return new Element(AutomationClient.Instance.FromHandle(handle));
    }

    /// <see cref="IElementDetector.FromHandleAsync"/>
    public async Task<IElement> FromHandleAsync(nint handle)
    {
      Logger.Info(ClassId,
        $"Handle=[{handle}]",
        $"{nameof(FromHandleAsync)}");

      /////////////
      // get element from handle
      /////////////
      return new Element(await AutomationClient.Instance.FromHandleAsync(handle).ConfigureAwait(false));
    }

    /// <see cref="IElementDetector"/>
    public IElement FromPoint(System.Drawing.Point point)
    {
      Logger.Info(ClassId,
        $"Point=[{point}]", 
        $"{nameof(FromPoint)}");

      /////////////
      // get element from point
      /////////////
      return new Element(AutomationClient.Instance.FromPoint(point));
    }

    /// <see cref="IElementDetector"/>
    public async Task<IElement> FromPointAsync(System.Drawing.Point point)
    {
      Logger.Info(ClassId,
        $"Point=[{point}]", 
        $"{nameof(FromPointAsync)}");

      /////////////
      // get element from point
      /////////////
      return new Element(await AutomationClient.Instance.FromPointAsync(point).ConfigureAwait(false));
    }

    /// <see cref="IElementDetector"/>
    public IEnumerable<IElement> Find(IElement root, TimeSpan? timeout = null, params ControlType[] controlTypes)
    {
      Logger.Info(ClassId,
        $"Root=[{root}]. Timeout=[{timeout}].", 
        $"{nameof(Find)}");

      // A null root gives an empty sequence rather than an exception, so callers can pass an
      // unresolved element without checking it first.
      if (root == null)
        return Array.Empty<IElement>();

      // A timeout becomes a predicate on elapsed milliseconds, so a 2-second timeout keeps
      // returning true while elapsedMs < 2000. Control types become a filter that keeps only
      // elements whose Type is in the array. A missing timeout, or a null or empty type array,
      // passes null in place of the predicate. Select is deferred, so the Element wrappers are
      // built only when the caller enumerates, and enumerating again builds new ones.
      return
        AutomationClient.Instance.FindAll(root.NativeElement,
              timeout.HasValue ? new Func<int, long, bool>((_, elapsedMs) => elapsedMs < timeout.Value.TotalMilliseconds) : null,
              controlTypes != null && controlTypes.Any() ? new Func<IAutomationElement, bool>(element => controlTypes.Contains(element.Type)) : null)
            .Select(element => new Element(element));
    }

    /// <see cref="IElementDetector"/>
    public async Task<IEnumerable<IElement>> FindAsync(IElement root, TimeSpan? timeout = null, params ControlType[] controlTypes)
    {
      Logger.Info(ClassId,
        $"Root=[{root}]. Timeout=[{timeout}].", 
        $"{nameof(FindAsync)}");

      /////////////
      // run in Specific stuff (Thread, Task, UI-Thread, etc.)
      /////////////      
      Exception exception = null;
      // Only the Find call runs inside Task.Run; the deferred Select wrapping still runs later, on
      // whatever thread enumerates the result.
      var result = await Task.Run(() =>
      {
        try
        {
          return Find(root, timeout, controlTypes);
        }
        catch (Exception exc)
        {
          Logger.Error(ClassId,
            $"Exception occurred during finding the elements." +
            $"Exception=[{exc.Message}].", exc, 
            $"{nameof(FindAsync)}");

          // The exception is stored and an empty array returned so the task completes normally;
          // the check after the await then rethrows the exception to the caller once it has been
          // logged.
          exception = exc;
          return Array.Empty<IElement>();
        }
      }).ConfigureAwait(false);

      if (exception != null)
        throw exception;

      return result;
    }
  }
}
