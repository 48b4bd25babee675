/*
 * Process agent manager for the SearchUI process, using default search parameters apart from the
 * name.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class SearchUiProcessAgentManager : ProcessAgentManager
    {
        public SearchUiProcessAgentManager(InitParams initParams)
            : base(initParams, new ProcessSearchParams("SearchUI"))
        {
        }
    }
}
