/*
 * Base for typed transforms. Subclasses write only the generic Transform, and the untyped overload
 * forwards to it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public abstract class Transformer<TIn,TOut> : ITransformer<TIn,TOut>
    {
        public abstract IEnumerable<TOut> Transform(IEnumerable<TIn> list);

        public IEnumerable Transform(IEnumerable list)
        {
            // Cast is lazy, so an element of the wrong type throws InvalidCastException only when
            // the result is enumerated.
            return Transform(list.Cast<TIn>());
        }
    }
}
