using System;
using System.Collections.Generic;
using Briteza.Overlays.Core.Models.Overlays.Regions;

namespace Briteza.Overlays.Core.Models.Overlays
{
    /// <summary>
    /// One page of an overlay; region actions switch pages by <see cref="Id"/>.
    /// </summary>
    public class OverlayPage
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Region> Regions { get; set; } = new();
    }
}
