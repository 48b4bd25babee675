/*
 * Shadows a query's bounds, process id and window ids so the reflection layer sees them under
 * matching names.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IQueryWithReflectionMetadata : Framework.IQuery
    {

        // Read-write, to be cloned from original
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Bounds")]
        new Framework.IBounds Bounds { get; }

        /// <summary>
        /// ProcessId is the only member here left to ordinary cloning; Bounds and WindowIds are
        /// flagged IsClonedManually.
        /// </summary>
        [Property]
        [ReflectingPropertyName("ProcessId")]
        new string ProcessId { get; }

        // Read-write, to be cloned from original
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("WindowIds")]
        new IEnumerable<string> WindowIds { get; }
    }
}
