using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// What <see cref="IQuery"/> adds to the query: its rectangle and window ids read once.
    /// </summary>
    public partial class Query : IQuery
    {
        private List<string> _cachedWindowIds;

        public Rect? GetBoundsRect()
        {
            Rect rect;
            var bounds = Bounds;
            return bounds != null && bounds.TryGetRectangularData(out rect) ? rect : (Rect?)null;
        }

        public IEnumerable<string> GetCachedWindowIds()
        {
            return _cachedWindowIds ?? (_cachedWindowIds = WindowIds.ToList());
        }
    }
}
