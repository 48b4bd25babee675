/*
 * Defines a sequential-layout struct for a multiple-faces sample, along with two event-arg
 * wrappers, one for the raw struct and one for a converted MultipleFacesInfoData. The converter
 * turns the microsecond timestamp into milliseconds and both face positions into Vector3 values.
 * The converted form can be flattened into a property bag.
 */
using System;
using Tobii.StreamEngine;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// With sequential layout, field order and field types fix the memory layout, so reordering or
    /// retyping these fields changes what marshalled data lands in each field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tobii_multiple_faces_t
    {
        public long timestamp_us;
        /// <summary>
        /// The face count is not carried into MultipleFacesInfoData.
        /// </summary>
        public int faces_count_t;
        public TobiiVector3 face_one_xyz;
        public TobiiVector3 face_two_xyz;
    }

    public class MultipleFacesEventArgs : EventArgs
    {
        public MultipleFacesEventArgs(tobii_multiple_faces_t multipleFacesData)
        {
            this.MultipleFacesData = multipleFacesData;
        }

        public tobii_multiple_faces_t MultipleFacesData { get; }
    }

    public sealed class MultipleFacesDataEventArgs : EventArgs
    {
        public MultipleFacesDataEventArgs(MultipleFacesInfoData multipleFacesInfoData)
        {
            this.MultipleFacesData = multipleFacesInfoData;
        }

        public MultipleFacesInfoData MultipleFacesData { get; }
    }

    public sealed class MultipleFacesInfoData : IPropertyBagConvertible
    {
        public MultipleFacesInfoData(double timestamp, Vector3 faceOnePosition, Vector3 faceTwoPosition)
        {
            this.Timestamp = timestamp;
            this.FaceOnePosition = faceOnePosition;
            this.FaceTwoPosition = faceTwoPosition;
        }
        
        /// <summary>
        /// The setters are private and are only assigned in the constructor, so instances do not
        /// change after creation.
        /// </summary>
        public double Timestamp { get; private set; }

        public Vector3 FaceOnePosition { get; private set; }

        public Vector3 FaceTwoPosition { get; private set; }

        public IPropertyBag ConvertToPropertyBag()
        {
            var builder = new PropertyBagBuilder();

            builder.Add(nameof(Timestamp), Timestamp);
            builder.Add(nameof(FaceOnePosition), FaceOnePosition);
            builder.Add(nameof(FaceTwoPosition), FaceTwoPosition);

            return builder.Build();
        }

        /// <summary>
        /// There is no validity or count check: both positions are copied whatever the reported
        /// count is.
        /// </summary>
        internal static MultipleFacesInfoData CreateFromStreamEngineMultipleFacesData(tobii_multiple_faces_t data)
        {
            return new MultipleFacesInfoData(
                data.timestamp_us.MicrosecondsToMilliseconds(),
                data.face_one_xyz.ToVector3(),
                data.face_two_xyz.ToVector3());
        }
    }
}
