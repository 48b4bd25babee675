/*
 * Declares the abstract base for queries: subclasses supply bounds, process id and window ids,
 * plus setters for bounds and process id, which the reflection interface exposes only as getters.
 */
using Tobii.EyeX.Framework;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class QueryBase : InteractionObjectBaseOld, IQueryWithReflectionMetadata
    {
        public abstract IBounds Bounds { get; }
        public abstract void SetBounds(IBounds value);
        public abstract string ProcessId { get; }
        public abstract void SetProcessId(string processId);
        public abstract IEnumerable<string> WindowIds { get; }


        protected QueryBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }
    }
}
