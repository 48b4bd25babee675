/*
 * For each gaze point received, asks the query target for interactors inside a fixed-size square
 * centered on that point. Any exception from the query is logged as a warning and swallowed, so a
 * failed query does not stop the node from handling later gaze points.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Converts TimestampedVector2Package into Interactor QueryAPI call requests.
    /// </summary>
    class InteractorQueryingNode : LeafNode<TimestampedVector2Package>
    {
        /// <summary>
        /// The value equals 96 / 25.4 and is used only as a divisor for the query size.
        /// </summary>
        private static double PPMM = 3.7795275590551185;
        /// <summary>
        /// 180 / 3.7795275590551185 = 47.625, so the query square is 47.625 units on each side.
        /// </summary>
        private static readonly Size QueryRectangleSize = new Size(180 / PPMM, 180 / PPMM);
        private readonly IQueryTarget _QueryTarget;

        public InteractorQueryingNode(IQueryTarget QueryTarget)
        {
            _QueryTarget = QueryTarget;
            WantsData = true;
        }


        public override void OnDataReceived(TimestampedVector2Package data)
        {
            Instrumentation.Increment(CounterEnum.MessagesReceivedInput);
            MakeRequestForInteractors(data.Data.Data);
        }

        private void MakeRequestForInteractors(Vector2 gazePoint)
        {
            // The square is centered on the gaze point. For a gaze at (500, 300), the rectangle's
            // left and top are 476.1875 and 276.1875, and its width and height are both 47.625.
            var query = Query.Create(new Rectangle(gazePoint.X - QueryRectangleSize.Width / 2,
                                              gazePoint.Y - QueryRectangleSize.Height / 2,
                                              QueryRectangleSize.Width,
                                              QueryRectangleSize.Height), null, null);
            // Both catch blocks log the same message, so an InvalidQueryException and any other
            // exception are handled the same way.
            try
            {
                _QueryTarget.HandleQuery(query);
            }
            catch (InvalidQueryException ex)
            {
                this.LogWarning("Make request for interactors failed", ex);
            }
            catch (Exception ex)
            {
                this.LogWarning("Make request for interactors failed", ex);
            }
        }
    }
}
