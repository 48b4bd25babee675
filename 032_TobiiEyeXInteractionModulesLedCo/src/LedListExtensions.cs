/*
 * Extension helpers over a read-only LED list: one keeps the LEDs whose property flags intersect a
 * mask, and the other folds every LED's bounds into one axis-aligned box spanning them all.
 */
using System.Collections.Generic;
using Tobii.JalmeTro.Interaction.Modules.LedControl;

public static class LedListExtensions
{
    internal static IReadOnlyList<Led> ComputeLeds(this IReadOnlyList<Led> leds, LedProperty mask)
    {
        // A zero mask means no filtering, and the same list instance is returned rather than a
        // copy.
        if (mask == 0)
            return leds;
            
        var count = leds.Count;
        var m = (int)mask;
        var result = new List<Led>(count);
        
        // An LED is kept when any of its property bits overlaps the mask, not only when all of
        // them match; for example, mask 0b011 keeps an LED whose flags are 0b010.
        for (int i = 0; i < count; i++)
            if (((int)leds[i].Properties & m) != 0)
                result.Add(leds[i]);

        return result;
    }

    internal static IBounds ComputeBounds(this IReadOnlyList<Led> leds)
    {
        // With no LEDs the shared zero-size box at the origin comes back; otherwise the first LED
        // seeds the extremes and each later LED widens them per axis.
        if (leds.Count == 0)
            return BoundingBox.Empty;

        var minX = leds[0].Bounds.MinX;
        var maxX = leds[0].Bounds.MaxX;
        var minY = leds[0].Bounds.MinY;
        var maxY = leds[0].Bounds.MaxY;
        var minZ = leds[0].Bounds.MinZ;
        var maxZ = leds[0].Bounds.MaxZ;

        for (int i = 1; i < leds.Count; i++)
        {
            var bounds = leds[i].Bounds;

            if (bounds.MinX < minX)
                minX = bounds.MinX;
            if (bounds.MaxX > maxX)
                maxX = bounds.MaxX;

            if (bounds.MinY < minY)
                minY = bounds.MinY;
            if (bounds.MaxY > maxY)
                maxY = bounds.MaxY;

            if (bounds.MinZ < minZ)
                minZ = bounds.MinZ;
            if (bounds.MaxZ > maxZ)
                maxZ = bounds.MaxZ;
        }

        return new BoundingBox(minX, minY, minZ, maxX, maxY, maxZ);
    }

}
