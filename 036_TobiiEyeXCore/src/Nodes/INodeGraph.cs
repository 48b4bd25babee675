/*
 * Graph contract: start it with or without diagnostics, and pass interactor-related wants-data
 * changes in.
 */
namespace Tobii.EyeX.Core.Nodes
{
    public interface INodeGraph
    {
        void UpdateInteractorRelatedWantsData(bool wantsData);

        void Start(bool enableDiagnostics);
    }
}
