/*
 * Wraps a native query handle and exposes what the engine asks for: the region as a bounds object,
 * the window ids involved and the requesting process id. Each getter queries the native side on
 * every access; nothing is cached.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;
using Bounds = Tobii.Interaction.Model.Bounds;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    public partial class Query : InteractionObject<Query>, IQuery
    {

        internal Query(Context context, System.IntPtr hQuery)
            : base(context, hQuery, true)
        {
        }

        public Bounds Bounds
        {
            get
            {
                System.IntPtr hBounds;
                EyeX.GetQueryBounds(this, out hBounds).Validate();
                // A fresh Bounds wrapper is created on each read.
                return new Bounds(Context, hBounds);
            }
        }

        /// <summary>
        /// The count is read first, then each id is fetched by index into a list that is filled
        /// eagerly, so the result does not change if the query does later; a count of zero gives an
        /// empty list.
        /// </summary>
        public IEnumerable<string> WindowIds
        {
            get
            {
                int count = 0;
                EyeX.GetQueryWindowIdCount(this, ref count).Validate();

                List<string> result = new List<string>();
                for (int i = 0; i < count; ++i)
                {
                    string windowId = EyeXUtils.GetString((System.IntPtr strPtr, ref int stringSize) => EyeX.GetQueryWindowId(this, i, strPtr, ref stringSize));
                    result.Add(windowId);
                }
                return result;
            }
        }

        public string ProcessId
        {
            // Read from the query's property named ProcessId as a string.
            get { return this.GetPropertyValue<string>("ProcessId"); }
        }


        IBounds IQuery.Bounds { get { return this.Bounds; } }
    }
}
