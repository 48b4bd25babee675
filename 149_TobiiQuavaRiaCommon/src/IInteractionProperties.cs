/*
 * Per-object interaction options shared between clients; every property is nullable, so each
 * option can be left unset rather than forced to a value.
 */
using System;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Common
{
    public interface IInteractionProperties
    {
        bool? Enabled { get; set; }
        TimeSpan? DwellTime { get; set; }
        bool? HideFeedbackIndicator { get; set; }
        bool? CanActivate { get; set; }
        bool? ModallyExclusive { get; set; }
        bool? AlwaysInteractive { get; set; }
        ActivationMethod? ActivationMethod { get; set; }
    }
}
