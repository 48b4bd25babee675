using System;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Utils = Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Mask can be used optionally by an Interactor to define the area of interest
    /// for event processing as a grid-based geometric shape, e.g. an irregular shaped window. If no
    /// mask is defined, the interactor behaves as a regular rectangular element,
    /// defined by the interactor bounds.
    /// </summary>
    /// <remarks>
    /// Typically highly magnified geometric regions of an irregular window will be
    /// used, to achieve very precise mapping between the mask and the window. A
    /// grid-based mask is faster to process than imprecise algebraic geometry
    /// with similar precision.
    /// A mask is simply a two dimensional array of pixels with a bit packed format where
    /// each bit represents an individual pixel in the two dimensional area.
    /// Each pixel value represents whether the pixel is in a valid area (1) or
    /// outside of it (0).
    /// The size of the mask array is determined by the client.
    /// The mask itself can never be a single point, so it will always be at least
    /// the size of one byte. Note that the number of pixels will not always fit perfectly
    /// into the number of bytes. In that case, the remaining bits at the end of the last
    /// byte will be left unused/unset.
    /// Example: If the defined size of the mask is set to a width of 4 pixels and a
    /// height of 5 pixels resulting in 20 pixels in totals, the mask will be stored in 3 bytes.
    /// The first 4 bits in the first byte represent the 4 pixels in the first row.
    /// The remaining 4 bits in the first byte will represent the first 4 pixels in the second row.
    /// The second byte will represent the next 8 pixels and the third byte will represent the last 4 pixels.
    /// The 4 remaining bits at the end of the third byte will be left unset.
    /// The mask size is virtually decoupled from the on-screen size of the interactor.
    /// If the source area is magnified, you will typically use a smaller mask array
    /// to define the the same valid region. For example, if the source dimensions of a container element
    /// will be magnified by 100% (i.e. 200%), the mask can be defined to match the magnified
    /// size resulting in a high-precision on-screen match.
    /// Alternatively, the mask size can be defined to match the source size and the interactor
    /// bounds can be defined to match the magnified area.
    /// Masks are specified "back to front".
    /// Each disk has a major and minor axis along the coordinate system of the disk.
    /// A valid region is defined by filling the valid disks within the major and minor axis.
    /// Masks never define areas by subtracting regions from lower priority masks. If it is necessary to remove a
    /// certain masking region then another mask in a different Interactor in a higher priority Z value should be used.
    /// However, bounding boxes can be used alternatively. Interactors can process events independently of one another
    /// if the windows are bounded independently.
    /// For example, by defining a mask within a lower
    /// priority bounding box the mask can remain associated with one object but can allow
    /// events to be passed through to another object.
    /// </remarks>
    public class Mask : InteractionObject<Mask>, IMask
    {
        /// <summary>
        /// The parameter is a mask handle despite its name.
        /// </summary>
        public Mask(Context context, IntPtr hInteractor) : base(context, hInteractor)
        {
        }

        /// <summary>
        /// Gets the number of columns in the mask.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                int columnCount;
                int rowCount;
                int dataSize = 0;

                // A zero-size call with no buffer only queries the dimensions; columns and rows
                // come back without any data being copied.
                InteropHelper.Validate(Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, IntPtr.Zero, ref dataSize));

                return columnCount;
            }
        }

        /// <summary>
        /// Gets the number of rows in the mask.
        /// </summary>
        public int RowCount
        {
            get
            {
                int columnCount;
                int rowCount;
                int dataSize = 0;

                InteropHelper.Validate(Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, IntPtr.Zero, ref dataSize));

                return rowCount;
            }
        }

        /// <summary>
        /// Gets the mask bits.
        /// </summary>
        public byte[] Data
        {
            get
            {
                int columnCount;
                int rowCount;
                int dataSize = 0;

                // The first call reports the needed byte count in dataSize; the second call fills
                // a buffer of exactly that size.
                InteropHelper.Validate(Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, IntPtr.Zero, ref dataSize));

                // An empty mask returns an empty array without a second native call.
                if (dataSize == 0)
                {
                    return new byte[0];
                }

                var maskData = new byte[dataSize];
                using (var pinMaskData = Utils.Pin.Create(maskData))
                {
                    InteropHelper.Validate(Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, pinMaskData, ref dataSize));
                }

                return maskData;
            }
        }
    }
}
