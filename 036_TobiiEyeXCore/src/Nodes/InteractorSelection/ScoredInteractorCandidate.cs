using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// What a client is told about an interactor that competed for the gaze focus.
    /// </summary>
    public class ScoredInteractorCandidate : IPropertyBagConvertible
    {
        public ScoredInteractorCandidate(string id, string windowId, double score, Rectangle bounds, bool smallItemDetectionEnabled)
        {
            Id = id;
            WindowId = windowId;
            Score = score;
            Bounds = bounds;
            SmallItemDetectionEnabled = smallItemDetectionEnabled;
        }

        public string Id { get; private set; }

        public string WindowId { get; private set; }

        public double Score { get; private set; }

        public Rectangle Bounds { get; private set; }

        public bool SmallItemDetectionEnabled { get; private set; }

        public IPropertyBag ConvertToPropertyBag()
        {
            return new PropertyBagBuilder()
                .Add("Id", Id)
                .Add("WindowId", WindowId)
                .Add("Score", Score)
                .Add("Bounds", Bounds)
                .Add("SmallItemDetectionEnabled", SmallItemDetectionEnabled)
                .Build();
        }
    }
}
