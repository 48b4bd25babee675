/*
 * Splits a string of one or more JSON objects written back to back into FaceInfo instances,
 * keeping their order in the text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class FaceInfoParser
    {
        public FaceInfo[] Parse(string content)
        {
            var faceInfos = new List<FaceInfo>();
            var jsonSerializer = new JsonSerializer();

            using (var reader = new StringReader(content))
            using (JsonReader jsonReader = new JsonTextReader(reader))
            {
                jsonReader.SupportMultipleContent = true; // Accommodate to multi-object JSON string content.
                
                // Each Read moves to the next top-level token, and Deserialize then consumes that
                // whole object. For content "{...}{...}" the loop runs twice, and empty content
                // gives an empty array.
                while (jsonReader.Read())
                {
                    var faceInfo = jsonSerializer.Deserialize<FaceInfo>(jsonReader);
                    faceInfos.Add(faceInfo);
                }
            }

            return faceInfos.ToArray();
        }
    }
}
