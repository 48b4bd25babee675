/*
 * Defines a COM-visible, IUnknown-based interface for a window that takes written text and
 * backspaces and tracks both its preceding context and the current verbatim input.
 */
namespace ZalreRia.SharedComponents.WordPrediction
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("E189FEC7-967B-4E64-971E-224C3120FD00")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITargetWindow : IDisposable
    {
		void Write(string text);

        string Context { get; }

        string CurrentVerbatimInput { get; }

        void Backspace();

        void AddToCurrentVerbatimInput(string text);

        void ClearCurrentVerbatimInput();

        bool ShouldMakeUppercaseOnEmptyContext();
    }
}
