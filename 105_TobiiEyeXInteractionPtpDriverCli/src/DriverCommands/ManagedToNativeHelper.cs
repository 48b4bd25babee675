/*
 * Prepares a value for marshalling: enums become their underlying integer type, other values pass
 * through unchanged, and the marshalled size of the resulting type is recorded.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class ManagedToNativeHelper<T>
    {
        public ManagedToNativeHelper(T managedValue)
        {
            Type nativeType;

            var type = typeof (T);

            if (type.IsEnum)
            {
                nativeType = Enum.GetUnderlyingType(type);
                // For example GestureRecognizerMode.ThresholdSmallMovements becomes the int 1, and
                // NativeSize becomes 4.
                NativeValue = Convert.ChangeType(managedValue, nativeType);
            }
            else
            {
                nativeType = type;
                NativeValue = managedValue;
            }

            NativeSize = Marshal.SizeOf(nativeType);
        }

        public object NativeValue { get; }

        public int NativeSize { get; }
    }
}
