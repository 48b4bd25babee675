using System.Runtime.CompilerServices;

// The interaction core's CoreInstaller creates the low-power sensor streams (PresenceSensor, Altek LowPowerSensor).
[assembly: InternalsVisibleTo("Tobii.EyeX.Interaction.Core")]
