/*
 * Builds a MultipleFacesData from a raw behavior event and forwards it, with the interactor id, to
 * the callback given at construction. Events without multiple-face params return early and produce
 * nothing.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class MultipleFacesEventHelper
    {
        #region Properties
        #endregion

        #region Fields
        readonly Action<string, MultipleFacesData> _nextMultipleFacesCallback;
        #endregion

        #region Constructors
        public MultipleFacesEventHelper(Action<string, MultipleFacesData> nextMultipleFacesCallback)
        {
            _nextMultipleFacesCallback = nextMultipleFacesCallback;
        }
        #endregion

        #region Events

        #endregion

        #region Methods
        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            Client.MultipleFacesDataEventParams multipleFacesDataEventParams;
            // Events of other behavior types end here with no callback.
            if ( false == behavior.TryGetMultipleFacesBehaviorParams(out multipleFacesDataEventParams) ) {
                return;
            }

            double engineTimestamp;
            // The lookup's result is not checked; engineTimestamp is used as this call left it.
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);

            // Always two slots, whatever FacesCount says. With FacesCount 1, the array still holds
            // two vectors, and the second is built from the face-two fields.
            var facePositions = new Vector3[2] {
                new Vector3(multipleFacesDataEventParams.FaceOnePositionX, multipleFacesDataEventParams.FaceOnePositionY, multipleFacesDataEventParams.FaceOnePositionZ),
                new Vector3(multipleFacesDataEventParams.FaceTwoPositionX, multipleFacesDataEventParams.FaceTwoPositionY, multipleFacesDataEventParams.FaceTwoPositionZ) };

            // The count is passed beside the array rather than used to size it, so readers must
            // rely on FaceCount to know how many entries apply.
            MultipleFacesData newData = new MultipleFacesData((uint)multipleFacesDataEventParams.FacesCount, facePositions, multipleFacesDataEventParams.Timestamp, engineTimestamp);
            _nextMultipleFacesCallback?.Invoke(interactorId, newData);

        }
        #endregion
    }
}
