// Stand-in for Segment's message model (Segment.Model): the property, trait and context bags the callers
// fill, and the options that carry a context along with a call.
using System.Collections.Generic;

namespace Segment.Model
{
    public class Properties : Dictionary<string, object>
    {
    }

    public class Traits : Dictionary<string, object>
    {
    }

    public class Context : Dictionary<string, object>
    {
    }

    public class Options
    {
        public Context Context { get; private set; }

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }
    }
}
