/*
 * Entry points for getting elements: the desktop root, the element for a window handle or under a
 * screen point, and a search beneath a root filtered by control types, each in a blocking and a
 * Task-returning form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;

namespace Briteza.ElementDetection.Models
{
    public interface IElementDetector
    {
        IElement GetDesktop();

        Task<IElement> GetDesktopAsync();

        IElement FromHandle(IntPtr handle);

        Task<IElement> FromHandleAsync(IntPtr handle);

        IElement FromPoint(Point point);

        Task<IElement> FromPointAsync(Point point);

        IEnumerable<IElement> Find(IElement root, TimeSpan? timeout = null, params ControlType[] controlTypes);

        Task<IEnumerable<IElement>> FindAsync(IElement root, TimeSpan? timeout = null, params ControlType[] controlTypes);
    }
}
