/*
 * Plain mutable data holder pairing a Guid Id with Name and EventName strings, with no validation.
 */
using System;

namespace Tobii.Experience.Streaming.Definitions
{
    public class VirtualCameraConfig
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string EventName { get; set; }
    }
}
