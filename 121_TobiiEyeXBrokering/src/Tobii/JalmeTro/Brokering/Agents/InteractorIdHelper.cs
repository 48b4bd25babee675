using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.JalmeTro.Framework;
using Tobii.JalmeTro.Foundation;

namespace Tobii.JalmeTro.Brokering.Agents
{
    /// <summary>
    /// A class that can be used to modify an interactor id to attach a prefix to it, or to strip a
    /// prefix from an id to get back the original id. This can be used to augment interactor ids with
    /// an extra prefix that can for example be used to identify the application that connects to the
    /// engine. 
    /// </summary>
    public class InteractorIdHelper
    {
        /// <summary>
        /// Length of the default "D" format of a GUID (32 hex digits and 4 hyphens, 36 characters),
        /// taken from a real value so it matches Guid.ToString().
        /// </summary>
        private static readonly int GuidLength = Guid.NewGuid().ToString().Length;
        private const string _separator = "/";

        /// <summary>
        /// Gets the prefix of the id.
        /// </summary>
        /// <param name="id">The full id to get the prefix of.</param>
        /// <returns>The prefix of the id.</returns>
        public static string GetPrefix(string id)
        {
            int sepIndex = IndexOfSeparator(id);
            // Null means there is no prefix: the id has no separator at all.
            if (sepIndex < 0) return null;
            return id.Substring(0, sepIndex);
        }

        /// <summary>
        /// Removes the prefix from the given id.
        /// </summary>
        /// <param name="id">The full id to remove the prefix from.</param>
        /// <returns>The id with the prefix removed.</returns>
        public static string RemovePrefix(string id)
        {
            int sepIndex = IndexOfSeparator(id);
            // An id without a separator is returned unchanged, so calling this on an unprefixed id
            // does no harm.
            if (sepIndex < 0) return id;
            return id.Substring(sepIndex + 1);
        }

        /// <summary>
        /// Adds the specified prefix to all interactors in the snapshot.
        /// </summary>
        /// <param name="snapshot">The snapshot to add a prefix to.</param>
        /// <param name="prefix">The prefix to add to the ids.</param>
        public static void AddPrefixToInteractors(ISnapshot snapshot, string prefix)
        {
            foreach (var interactor in snapshot.Interactors)
            {
                var newId = AddPrefix(interactor.Id, prefix);
                var newParentId = AddPrefix(interactor.ParentId, prefix);
                var interactorImpl = interactor as Interactor;
                if (interactorImpl != null)
                {
                    interactorImpl.Id = newId;
                    // A parent id of "_RootId" is left unprefixed so top-level interactors still
                    // point at the shared root. The test reads the current ParentId after Id has
                    // been set, so it sees the original value.
                    if (!string.Equals(interactorImpl.ParentId, "_RootId")) interactorImpl.ParentId = newParentId;
                }
                else
                {
                    // Interactors that are not the concrete Interactor type are updated through
                    // the property bag, under the same property names.
                    interactor.SetValue("Id", newId);
                    if (!string.Equals(interactor.ParentId, "_RootId")) interactor.SetValue("ParentId", newParentId);
                }
                
            }
        }

        /// <summary>
        /// Removes the prefix from the id of the interactor in the event.
        /// </summary>
        /// <param name="event">The interaction event to remove the prefix from.</param>
        /// <returns>The event, with the interactor id prefix removed.</returns>
        public static IInteractionEvent RemovePrefixFromInteractorId(IInteractionEvent @event)
        {
            string originalId = RemovePrefix(@event.InteractorId);
            var eventImpl = @event as InteractionEvent;
            if (eventImpl != null)
            {
                eventImpl.InteractorId = originalId;
                return eventImpl;
            }
            else
            {
                // Same property-bag path as for interactors; the event object is changed in place
                // and returned.
                @event.SetValue("InteractorId", originalId);
                return @event;
            }
        }

        private static string AddPrefix(string id, string prefix)
        {
            return prefix + _separator + id;
        }

        private static int IndexOfSeparator(string id)
        {
            // A prefix counts as a GUID only if the character right after the first GuidLength
            // characters is the separator, so an id whose own part contains "/" still splits after
            // the GUID. Only the position is checked, not that the first part is a valid GUID.
            if (id.Length > GuidLength && id[GuidLength] == _separator[0])
            {
                // ID is a guid and the character at the GUID-length index is our separator 
                return GuidLength;
            }
            // This is an old id, return the first separator we find 
            return id.IndexOf(_separator, StringComparison.OrdinalIgnoreCase);
        }
    }
}
