/*
 * Holds one application's entry: Id is fixed when the object is built, while Name, Icon and
 * Enabled can be changed only by code in the same assembly.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class AcceleratedApplication
    {
        public AcceleratedApplication(Guid id, string name, string icon, bool enabled)
        {
            Id = id;
            Name = name;
            Icon = icon;
            Enabled = enabled;
        }

        public Guid Id { get; private set; }
        public string Name { get; internal set; }
        public string Icon { get; internal set; }
        public bool Enabled { get; internal set; }
    }
}
