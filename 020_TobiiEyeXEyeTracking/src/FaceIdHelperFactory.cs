/*
 * MEF-exported factory shared as a single instance, which builds one FaceIdHelper per eye tracker
 * it is asked for. It gives each helper the imported user-name provider and a fresh FaceIdApi.
 */
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.EyeX.Common;
using System.ComponentModel.Composition;

namespace Tobii.EyeX.EyeTracking
{
    public interface IFaceIdHelperFactory
    {
        IFaceIdHelper CreateFaceIdHelper(IEyeTracker eyeTracker);
    }

    [Export(typeof(IFaceIdHelperFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FaceIdHelperFactory : IFaceIdHelperFactory
    {
        private readonly ICustomCommandHelper _customCommandHelper = null;
        private readonly ICustomStreamHelper _customStreamHelper = null;
        private readonly IUserNameProvider _userNameProvider = null;

        [ImportingConstructor]
        public FaceIdHelperFactory(ICustomCommandHelper customCommandHelper, ICustomStreamHelper customStreamHelper, IUserNameProvider userNameProvider)
        {
            _customCommandHelper = customCommandHelper;
            _customStreamHelper = customStreamHelper;
            _userNameProvider = userNameProvider;
        }

        /// <summary>
        /// Each call returns a new helper whose constructor immediately sets parameters and queries
        /// the tracker. The caller owns the helper and must dispose it to unsubscribe.
        /// </summary>
        public IFaceIdHelper CreateFaceIdHelper(IEyeTracker eyeTracker) =>
            new FaceIdHelper(eyeTracker, _userNameProvider, new FaceIdApi());
    }
}
