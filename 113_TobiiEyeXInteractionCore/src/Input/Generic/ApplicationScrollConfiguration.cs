using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    /// <summary>
    /// One scrolling rule for an application, matched by process name and/or window class. An empty
    /// ApplicationName matches by class only, as the parent-window lookup in
    /// GenericPanRunnerFactory does.
    /// </summary>
    public class ApplicationScrollConfiguration
    {
        public ApplicationScrollConfiguration()
        {
            PanMethods = new List<PanMethod>();
            ApplicationName = string.Empty;
            ApplicationId = Guid.Empty;
            WindowClassName = string.Empty;
        }

        public Guid ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string WindowClassName { get; set; }
        public List<PanMethod> PanMethods { get; private set; }
    }

    /// <summary>
    /// A named collection type, so that a list of configurations can be loaded from XAML.
    /// </summary>
    public class ApplicationScrollingConfigurationCollection : List<ApplicationScrollConfiguration>
    {
    }
}
