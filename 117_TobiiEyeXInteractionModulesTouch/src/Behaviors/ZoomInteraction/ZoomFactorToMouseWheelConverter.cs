using System;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction {
    public class ZoomFactorToMouseWheelConverter {
        //values other than 1 is negative up to excluding 1 forexample 0.9 is up to -, and 1.2 is up to + in power
        public int Convert(double zoom) {
            // Example with the default multiplier of 4: zoom 1.2 gives |120 - 100| * 4 = 80, and
            // zoom 0.9 gives -40 once the sign is applied.
            var val = Math.Abs(zoom*100 - 100)*Multiplier;
            // The cast truncates toward zero, so a zoom change under 0.25 percent at multiplier 4
            // yields 0.
            return (zoom < 1 ? -1 : 1)*(int)val;
        }

        public double Multiplier { get; set; } = 4;
    }
}
