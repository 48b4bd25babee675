/*
 * Declares the abstract base for snapshots: subclasses supply the timestamp, window ids,
 * interactors and bounds and implement Validate, while the reflection model is handed to
 * InteractionObjectBaseOld.
 */
using Tobii.EyeX.Framework;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class SnapshotBase : InteractionObjectBaseOld, ISnapshotWithReflectionMetadata
    {
        public abstract void Validate();
        public abstract double Timestamp { get; }
        public abstract IEnumerable<string> WindowIds { get; }
        public abstract IEnumerable<IInteractor> Interactors { get; }
        public abstract IBounds Bounds { get; }

        protected SnapshotBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }
    }
}
