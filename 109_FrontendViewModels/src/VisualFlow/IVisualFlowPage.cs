using System.Collections.Generic;

namespace Frontend.VisualFlow
{
    /// <summary>
    /// A page that sees the state arguments before it is shown and may refuse to be shown.
    /// </summary>
    public interface IVisualFlowPage
    {
        bool BeforeActivation(KeyValuePair<string, object>[] args);
    }
}
