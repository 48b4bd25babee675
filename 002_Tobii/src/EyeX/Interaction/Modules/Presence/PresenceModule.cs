/*
 * Groups six presence and security features and registers each with a feature toggler, pairing it
 * with the settings node whose value switches it. The features arrive through the constructor and
 * are only stored. RegisterFeaturesIn does the registering, so a feature can be toggled only after
 * it has run.
 */
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Modules.Presence.DimScreen;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class PresenceModule : IModule
    {
        private readonly DimScreenFeature _dimScreenFeature;
        private readonly LockWindowsFeature _lockWindowsFeature;
        private readonly StayAwakeFeature _stayAwakeFeature;
        private readonly PrivacyFeature _privacyFeature;
        private readonly FaceIdFeature _faceIdFeature;
        private readonly PeekerFeature _peekerFeature;

        public PresenceModule(
            DimScreenFeature dimScreenFeature,
            LockWindowsFeature lockWindowsFeature,
            StayAwakeFeature stayAwakeFeature,
            PrivacyFeature privacyFeature,
            IFaceIdFeature faceIdFeature, 
            PeekerFeature peekerFeature)
        {
            _dimScreenFeature = dimScreenFeature;
            _lockWindowsFeature = lockWindowsFeature;
            _stayAwakeFeature = stayAwakeFeature;
            _privacyFeature = privacyFeature;
            // The parameter is typed as the interface but stored as the concrete FaceIdFeature
            // through an as cast, which yields null for any other implementation.
            _faceIdFeature = faceIdFeature as FaceIdFeature;
            _peekerFeature = peekerFeature;
        }

        /// <summary>
        /// Each feature is paired with a selector for its settings node, and the toggler decides
        /// from that node when to run or halt it.
        /// </summary>
        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            featureToggler.RegisterRunnable(_dimScreenFeature, settings => settings.Presence.DimScreen);
            featureToggler.RegisterRunnable(_lockWindowsFeature, settings => settings.Security.LockWindows);
            featureToggler.RegisterRunnable(_stayAwakeFeature, settings => settings.Presence.StayAwake);
            // The privacy feature is keyed to the BlurScreen settings node, and Face ID uses a
            // child of that same node.
            featureToggler.RegisterRunnable(_privacyFeature, settings => settings.Security.BlurScreen);
            featureToggler.RegisterRunnable(_faceIdFeature, settings => settings.Security.BlurScreen.FaceId);
            featureToggler.RegisterRunnable(_peekerFeature, settings => settings.Security.Peeker);
        }
    }
}
