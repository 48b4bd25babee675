/*
 * Gives the window ids from the most recent query as unsigned 64-bit values.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Mediation
{
    public interface IQueriedWindowIdsProvider
    {
        IEnumerable<ulong> LastQueriedWindowIds { get; }
    }
}
