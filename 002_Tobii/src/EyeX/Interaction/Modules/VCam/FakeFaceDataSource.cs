/*
 * Replays recorded face landmark frames from an embedded resource in an endless loop, paced at
 * about one frame per 33 ms. The resource is loaded on the first GetNext and again whenever the
 * queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tobii.AvatarCommunication.FaceData;

namespace Tobii.EyeX.Interaction.Modules.VCam
{
    internal class FakeFaceDataSource : IFaceDataSource
    {
        private const int DefaultMillisecondsPerFrame = 33;

        private Queue<FacialLandmarksData> _fakeFaceData = new Queue<FacialLandmarksData>();
        private DateTime _previousFrameTime = new DateTime(1800, 1, 1);

        public async Task<FacialLandmarksData> GetNext(TimeSpan timeout)
        {
            if (!_fakeFaceData.Any())
            {
                Initialize();
            }

            // The delay is the rest of the 33 ms frame period, capped by timeout. Example: 10 ms
            // since the last frame with a 200 ms timeout waits 23 ms, while 50 ms gives a negative
            // delay and no wait. The initial previous-frame time lies far in the past, so the
            // first call does not wait.
            var fromPreviousFrame = (DateTime.Now - _previousFrameTime).TotalMilliseconds;
            var awaitDelay = Convert.ToInt32(Math.Min(DefaultMillisecondsPerFrame - fromPreviousFrame,
                timeout.TotalMilliseconds));

            if (awaitDelay > 0)
            {
                await Task.Delay(awaitDelay).ConfigureAwait(false);
            }

            // Dequeuing and re-enqueuing rotates the queue, so frames repeat in file order.
            var frame = _fakeFaceData.Dequeue();
            _fakeFaceData.Enqueue(frame);
            _previousFrameTime = DateTime.Now;
            return frame;
        }

        private void Initialize()
        {
            // Uses the first embedded resource whose name ends with .default_face_data.txt; First
            // throws if no name matches.
            using (var reader = new System.IO.StreamReader(
                Assembly
                    .GetExecutingAssembly()
                    .GetManifestResourceStream(
                        Assembly
                            .GetExecutingAssembly()
                            .GetManifestResourceNames()
                            .First(n => n.EndsWith(".default_face_data.txt")))))
            {
                var content = reader.ReadToEnd();
                // Splitting on both line-break characters with empty entries removed leaves one
                // JSON object per non-empty line.
                var lines = content.Split(new[] { "\n", "\r", Environment.NewLine },
                    StringSplitOptions.RemoveEmptyEntries);
                _fakeFaceData = new Queue<FacialLandmarksData>(lines.Select(JsonConvert.DeserializeObject<FacialLandmarksData>));
            }

        }
    }
}
