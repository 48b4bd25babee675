using System;

namespace Frontend.VisualFlow
{
    /// <summary>
    /// Creates the page view model of a flow state.
    /// </summary>
    public interface IViewModelProvider
    {
        object GetView(Type viewType);
    }
}
