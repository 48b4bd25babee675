/*
 * Shadows a snapshot's timestamp, window ids, interactors and bounds so each is reflected under
 * its own name.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface ISnapshotWithReflectionMetadata : Framework.ISnapshot
    {

        /// <summary>
        /// Timestamp is the only member cloned the ordinary way; window ids, interactors and bounds
        /// are flagged IsClonedManually, so whatever copies snapshots must handle those three
        /// itself.
        /// </summary>
        [Property]
        [ReflectingPropertyName("Timestamp")]
        new double Timestamp { get; }

        // Read-write but needs manual cloning
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("WindowIds")]
        new IEnumerable<string> WindowIds { get; }

        // Read-write but needs manual cloning
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Interactors")]
        new IEnumerable<Framework.IInteractor> Interactors { get; }


        // Read-write, to be cloned from original
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Bounds")]
        new Framework.IBounds Bounds { get; }
    }
}
