/*
 * Filter that keeps a token only when it is an instance of one of the accepted types.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL
{
    public class WhitelistTilFilter : TilFilterBase
    {
        public WhitelistTilFilter(IEnumerable<SerializableType> acceptedItems)
        {
            // Copies the sequence, so later changes to the caller's collection have no effect.
            AcceptedItemTypes = acceptedItems.ToList();
        }

        public IEnumerable<SerializableType> AcceptedItemTypes { get; private set; }

        public override bool Evaluate(InputToken token)
        {
            // Instances of subclasses count as accepted; an empty list rejects every token.
            return AcceptedItemTypes.Any(t => t.TypeInternal.IsInstanceOfType(token));
        }
    }
}
