/*
 * Holds native memory for marshaling helpers and frees it on disposal. NativeBufferHandle hands
 * its stored pointer to a native release function on either Dispose path. UnicodeStringMarshaler
 * copies a managed string into global memory as UTF-16 and writes the address into the caller's
 * pointer slot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
   internal class NativeBufferHandle: context_node_base, IDisposable
   {
      private unsafe sbyte* _ptr;

      private unsafe void ReleaseBuffer()
      {
         NativeModule.ReleaseNativeBuffer((void*)_ptr);
      }

      private unsafe void FinalizeBuffer()
      {
         NativeModule.ReleaseNativeBuffer((void*)_ptr);
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
      {
         if (A_0)
            NativeModule.ReleaseNativeBuffer((void*)_ptr);
         else
            FinalizeBuffer();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   internal class UnicodeStringMarshaler: context_node_base, IDisposable
   {
      private IntPtr _ip;

      /// <summary>
      /// StringToHGlobalUni returns a null-terminated UTF-16 copy, or IntPtr.Zero for a null
      /// string. The address is written as an 8-byte value into *_to_object, which the caller reads
      /// as its char pointer, while the marshaler keeps ownership until Dispose.
      /// </summary>
      public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
      {
         char* result;
         
         result = (char*)(void*)Marshal.StringToHGlobalUni(_from_object);
         _ip = (IntPtr)(void*)result;
         *(long*)_to_object = (long)_ip.ToPointer();
      }

      private void ReleaseString()
      {
         FreeString();
      }

      /// <summary>
      /// Zeroing _ip after FreeHGlobal makes a repeat call do nothing, and a null source string
      /// never reaches FreeHGlobal.
      /// </summary>
      private void FreeString()
      {
         if (_ip != IntPtr.Zero)
         {
            Marshal.FreeHGlobal(_ip);
            _ip = IntPtr.Zero;
         }
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
      {
         if (A_0)
            FreeString();
         else
            FreeString();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
