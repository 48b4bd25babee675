/*
 * Namespaces client ids: a prefix and "/" are joined onto interactor ids, parent ids and
 * virtual-window ids in snapshots, and the prefix is stripped from the interactor id of
 * interaction events. Foundation types are changed through their typed members, and any other
 * snapshot, interactor or event is changed by writing the named property. GetPrefix and
 * RemovePrefix split the id at the index IdHelper.IndexOfSeparator reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Server.Common
{
    public class ClientPrefixHelper
    {
        const string _separator = "/";

        public static string GetPrefix(string id)
        {
            int indexOf = IdHelper.IndexOfSeparator(id, _separator);

            // With no separator found, GetPrefix returns null, while RemovePrefix returns the id
            // unchanged.
            if (indexOf < 0)
            {
                return null;
            }

            // For "c1/w" with the separator at index 2, this yields "c1".
            return id.Substring(0, indexOf);
        }

        public static string RemovePrefix(string id)
        {
            int indexOf = IdHelper.IndexOfSeparator(id, _separator);

            if (indexOf < 0)
            {
                return id;
            }

            // Adding one skips the separator, so "c1/w" becomes "w".
            return id.Substring(indexOf + 1);
        }

        public static void AddPrefixToInteractors(ISnapshot snapshot, string prefix)
        {
            foreach (var interactor in snapshot.Interactors)
            {
                var prefixedInteractorId = AddPrefix(interactor.Id, prefix);
                
                if (interactor is Foundation.Interactor foundInteractor)
                {
                    foundInteractor.Id = prefixedInteractorId;

                    // Only ids recognised as virtual windows get the prefix; any other window id
                    // is kept as it is.
                    if(VirtualWindowHelper.HasVwPrefix(foundInteractor.WindowId))
                        foundInteractor.WindowId = AddPrefix(foundInteractor.WindowId, prefix);
                    
                    // The "_RootId" parent is left bare, while every other parent id is prefixed
                    // so it still matches its parent's prefixed id.
                    if (!string.Equals(foundInteractor.ParentId, "_RootId"))
                        foundInteractor.ParentId = AddPrefix(interactor.ParentId, prefix);
                }
                else
                {
                    // Other interactor types have no typed setters here, so the values are read
                    // and written by property key.
                    var originWindowId = interactor.GetValueOrDefault<string>("WindowId");
                    if (!string.IsNullOrEmpty(originWindowId) && VirtualWindowHelper.HasVwPrefix(originWindowId))
                    {
                        interactor.SetValue("WindowId", AddPrefix(originWindowId, prefix));
                    }

                    interactor.SetValue("Id", prefixedInteractorId);

                    if (!string.Equals(interactor.ParentId, "_RootId"))
                        interactor.SetValue("ParentId", AddPrefix(interactor.ParentId, prefix));
                }
            }
        }

        public static void AddPrefixToWindowIds(ISnapshot snapshot, string prefix)
        {
            string[] windowIds = snapshot.WindowIds.Select(wid => VirtualWindowHelper.HasVwPrefix(wid) ? AddPrefix(wid, prefix) : wid).ToArray();
            if (snapshot is Foundation.Snapshot foundSnapshot)
                foundSnapshot.SetWindowIds(windowIds);
            else
                snapshot.SetValue("WindowIds", windowIds);
        }
        
        public static void AddPrefixToNonAuthorativeWindowIds(Foundation.Snapshot snapshot, string prefix)
        {
            // A missing property falls back to an empty array.
            var nonAuthoritativeWIndowIds = snapshot.GetValueOrFallback("NonAuthoritativeWindowIds", () => new object[0])
                .Cast<string>().Select(wid => VirtualWindowHelper.HasVwPrefix(wid) ? AddPrefix(wid, prefix) : wid).ToArray();

            // The property is written only when at least one id exists, so an absent or empty list
            // leaves the snapshot untouched.
            if (nonAuthoritativeWIndowIds.Any())
            {
                snapshot.SetValue("NonAuthoritativeWindowIds", nonAuthoritativeWIndowIds);
            }
        }

        public static IInteractionEvent RemovePrefixFromInteractorId(IInteractionEvent @event)
        {
            var prefixRemovedInteractorId = RemovePrefix(@event.InteractorId);
            // Both branches change the given event in place and return that same instance.
            if(@event is Foundation.InteractionEvent foundationInteractionEvent)
            {
                foundationInteractionEvent.InteractorId = prefixRemovedInteractorId;
                return foundationInteractionEvent;
            }

            @event.SetValue("InteractorId", prefixRemovedInteractorId);
            return @event;
        }

        static string AddPrefix(string id, string prefix)
        {
            // For prefix "c1" and id "w", this gives "c1/w".
            return prefix + _separator + id;
        }
    }
}
