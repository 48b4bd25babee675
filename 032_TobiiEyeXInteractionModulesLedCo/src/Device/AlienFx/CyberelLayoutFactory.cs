/*
 * Builds a fixed three-dimensional LED layout for three laptop models from hard-coded zone tables.
 * CreateCassiniColorLayout picks one of two tables of eleven zones and turns each zone's centre
 * and size into a bounding box. It wraps each box in an Led that carries a derived LED id, the
 * zone's direction, category and position flags, the zone index as the vendor API id, and the
 * caller's device id. Cassini15R3 and Cassini15R4 share one table, and only Cassini17R4 has its
 * own coordinates. CyberelLedApiAbstraction hands the returned list to each notebook model it
 * recognizes.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl.Internal;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx
{
    /// <summary>
    /// Stateless: its one method starts a new LedListBuilder on every call, so each device gets its
    /// own set of Led objects.
    /// </summary>
    internal class CyberelLayoutFactory
    {
        /// <summary>
        /// Chooses the coordinate table. Only Cassini17R4 has its own coordinates, and every other
        /// value uses the shared cassiniLights15R34 table.
        /// </summary>
        internal enum CassiniVariety
        {
            Cassini17R4,
            Cassini15R4,
            Cassini15R3,
        }

        /// <summary>
        /// Create a three dimensional layout for a cassini color laptop
        /// </summary>
        internal static IReadOnlyList<Led> CreateCassiniColorLayout(uint deviceId, CassiniVariety variety)
        {
            (uint id, float x, float y, float z, float sx, float sy, float sz, LedProperty mask)[]
                cassiniLights17R4 =
                {
                    (0u, 157f, -55f, 88f, 76f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionLow),
                    (1u, 75f, -55f, 94.5f, 76f, 0f, 121f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                    (2u, -20f, -55f, 88f, 114f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                    (3u, -124.5f, -55f, 88f, 95f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionLow),
                    (4u, 0f, 196f, 0f, 20f, 29f, 0f, LedProperty.DirectionBack | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionHigh),
                    (5u, 0f, -15f, 2f, 92f, 6f, 0f, LedProperty.DirectionFront | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionCenter),
                    (6u, -92f, -53f, 173f, 100f, 0f, 56f, LedProperty.DirectionUp | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                    (7u, -209f, -69f, 124f, 0f, 2f, 256f, LedProperty.DirectionLeft | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionLow),
                    (8u, 209f, -69f, 124f, 0f, 2f, 256f, LedProperty.DirectionRight | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionLow),
                    (9u, -210f, 92f, -3f, 0f, 256f, 2f, LedProperty.DirectionLeft | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionCenter),
                    (10u, 210f, 92f, -3f, 0f, 256f, 2f, LedProperty.DirectionRight | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionCenter)
                };
            (uint id, float x, float y, float z, float sx, float sy, float sz, LedProperty mask)[] cassiniLights15R34 =
            {
                (0u, 135f, -54f, 82.5f, 76f, 0f, 121f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionLow),
                (1u, 59f, -54f, 76f, 76f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                (2u, -17f, -54f, 76f, 76f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                (3u, -93f, -54f, 76f, 76f, 0f, 108f, LedProperty.DirectionUp | LedProperty.CategoryKeyGroup | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionLow),
                (4u, 0f, 124f, 0f, 20f, 29f, 0f, LedProperty.DirectionBack | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionHigh),
                (5u, 0f, -21f, 1f, 88f, 6f, 0f, LedProperty.DirectionFront | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionCenter),
                (6u, -50f, -52f, 160f, 100f, 0f, 56f, LedProperty.DirectionUp | LedProperty.CategorySpecial | LedProperty.HorizontalPositionCenter | LedProperty.VerticalPositionLow),
                (7u, -192f, -65f, 129f, 0f, 2f, 256f, LedProperty.DirectionLeft | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionLow),
                (8u, 192f, -65f, 129f, 0f, 2f, 256f, LedProperty.DirectionRight | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionLow),
                (9u, -193f, 83f, -3f, 1f, 238f, 2f, LedProperty.DirectionLeft | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionLeft | LedProperty.VerticalPositionCenter),
                (10u, 193f, 83f, -3f, 1f, 238f, 2f, LedProperty.DirectionRight | LedProperty.CategoryAmbient | LedProperty.HorizontalPositionRight | LedProperty.VerticalPositionCenter)
            };

            // The conditional tests only for Cassini17R4, so Cassini15R4, Cassini15R3 and any
            // other cast value all get the cassiniLights15R34 coordinates.
            var coordinateBasis = variety == CassiniVariety.Cassini17R4 ? cassiniLights17R4 : cassiniLights15R34;
            var list = new LedListBuilder(105);
            // Each tuple holds a zone's id, its centre (x, y, z) and its extent along each
            // axis. A zero extent makes the zone a flat panel.
            foreach (var (id, x, y, z, sx, sy, sz, mask) in coordinateBasis)
            {
                // Bounds run from the centre minus half the extent to the centre plus half. For
                // zone 0 of the 17R4 table, x 157 with sx 76 gives 119 to 195, y stays at -55 on
                // both sides because sy is 0, and z 88 with sz 108 gives 34 to 142. The LED id is
                // 0x1000 plus the zone index, so zone 0 becomes 0x1000 and zone 10 becomes 0x100A.
                // VendorApiId keeps the raw index, which is what LFX_SetLightColor later receives.
                var led = new LedBuilder3D()
                    .Id((LedId)(0x1000 + id))
                    .Bounds(x - sx / 2f, y - sy / 2f, z - sz / 2f, x + sx / 2f, y + sy / 2f, z + sz / 2f)
                    .Properties(mask)
                    .VendorApiId(id)
                    .DeviceId(deviceId)
                    .Build();
                list.Add(led);
            }

            // Returns eleven LEDs in table order, with vendor ids 0 to 10, for both tables.
            return list.Build();
        }
    }
}
