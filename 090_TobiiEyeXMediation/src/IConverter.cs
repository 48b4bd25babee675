/*
 * Contract for converting behaviors, bounds, interaction events, snapshots and interactors between
 * client and server forms and between pixel and millimeter space; the Try methods report success
 * through their bool result.
 */
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Mediation
{
    public interface IConverter
    {
        bool TryConvertBehaviorToServer(IBehavior behavior);

        bool TryConvertBehaviorToClient(IBehavior behavior);

        bool TryConvertBoundsToMm(IBounds bounds, bool checkForCachedRectangle);

        bool TryConvertBoundsToPixels(IBounds bounds);

        void ConvertEventToPixelSpace(IInteractionEvent @event);

        void ConvertSnapshotToMmSpace(ISnapshot snapshot);

        void ConvertInteractorToMmSpace(IInteractor interactor);
    }
}
