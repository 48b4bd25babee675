/*
 * Turns a layout from a Uri or a Stream into an ILayout.
 */
using System;
using System.IO;
using Briteza.Keyboard.Core.Model.Entities.Layout;

namespace Briteza.Keyboard.Core.Model.LayoutLoading.Parsing
{
    internal interface ILayoutParser
    {
        ILayout Parse(Uri path);

        ILayout Parse(Stream stream);
    }
}
