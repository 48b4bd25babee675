/*
 * Contracts for transforms from one sequence to another, in an untyped form and a typed form.
 */
using System.Collections;
using System.Collections.Generic;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public interface ITransformer
    {

        IEnumerable Transform(IEnumerable list);
    }

    /// <summary>
    /// The in and out markers let a transform of base inputs or derived outputs be used where
    /// narrower types are expected.
    /// </summary>
    public interface ITransformer<in TIn,out TOut> : ITransformer
    {
        IEnumerable<TOut> Transform(IEnumerable<TIn> list);

    }
}
