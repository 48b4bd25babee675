/*
 * Describes a detected UI element: its name, control type, screen bounds and state flags, the
 * wrapped automation element, activation, and a search for related elements by control type,
 * either blocking or as a Task with an optional timeout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Briteza.ElementDetection.Models.UIAutomation.Element;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;

namespace Briteza.ElementDetection.Models
{
    public interface IElement
    {
        string Name { get; }

        ControlType Type { get; }

        Rectangle Bounds { get; }

        bool IsEnabled { get; }

        bool IsAvailable { get; }

        bool IsOffscreen { get; }

        IAutomationElement NativeElement { get; }

        void Activate();

        IEnumerable<IElement> Find(TreeScope scope, bool controlMustMatchAllGivenTypes, params ControlType[] types);

        System.Threading.Tasks.Task<IEnumerable<IElement>> FindAsync(TreeScope scope, bool controlMustMatchAllGivenTypes, TimeSpan? timeout, params ControlType[] types);
    }
}
