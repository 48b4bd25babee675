/*
 * Keeps at most one gaze wrapper per WPF element, matched by Equals on the wrapped element, and
 * creates new wrappers through WpfGazeElementFactory. It does no locking of its own; the
 * controller base calls it only while holding its lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public class WpfGazeElementCollection<T> : IEnumerable<T> where T : class, IWpfGazeElement
    {
        private readonly List<T> _elements = new List<T>();

        public T GetRegisteredElement(FrameworkElement element)
        {
            if (!Contains(element)) { return null; }

            // First cannot throw here because Contains has just found a match; an unregistered
            // element yields null instead.
            return _elements.First(e => element.Equals(e.Element));
        }

        public void Add(FrameworkElement element)
        {
            // Adding an element that is already present is ignored, so it keeps its existing
            // wrapper and any handler on it.
            if (Contains(element)) { return; }
            _elements.Add(WpfGazeElementFactory.Create<T>(element));
        }

        public void Remove(FrameworkElement element)
        {
            if (!Contains(element)) { return; }
            T existingElement = GetRegisteredElement(element);
            _elements.Remove(existingElement);
        }

        public bool Contains(FrameworkElement element)
        {
            // A null element is never reported as contained.
            return element != null && _elements.Any(e => element.Equals(e.Element));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
