/*
 * Wraps a native window cache in a managed class and declares fixed-size structs that stand in for
 * native types. ShotgunBridge holds a pointer to the native Cache and forwards windows events and
 * state queries to NativeModule functions. It keeps callback delegates in fields and turns native
 * 8-bit or UTF-16 log messages into managed strings for one logging callback. Disposing destroys
 * and frees the cache, then nulls the delegate fields it lists. ModuleUninitializer collects event
 * handlers and runs them under a lock when the AppDomain unloads or the process exits.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using Tobii.EyeX.Common.WindowsCacheBridgeNs;

namespace Tobii.EyeX.Common.WindowsCacheBridgeNs
{
   public class ShotgunBridge: CallbackTypes, IDisposable
   {
      /// <summary>
      /// Native cache that every public method passes to NativeModule. It is null after
      /// ReleaseResources and is freed with an 8-byte sized delete, which matches the Size = 8
      /// layout of Cache.
      /// </summary>
      private unsafe Cache* _windowsCache;
      /// <summary>
      /// Holding the delegates in fields keeps them reachable by the garbage collector for as long
      /// as the bridge holds them.
      /// </summary>
      private WindowCacheCallback _cacheCallback;
      private ActiveStateChangedCallback _activeSamplingStateChangedCallback;
      private PointCacheUpdatedCallback _cacheUpdatedCallback;
      private WindowRemovedCallback _windowRemovedCallback;
      private GetWindowFromPointCallback _getWindowFromPoint;
      private GetWindowInfoCallback _getWindowInfoCallback;
      private GetWindowInfoCallbackConverted _getWindowManagedDelegate;
      private GetWindowClassNameCallback _getWindowClassName;
      private GetWindowClassNameConverted _getWindowClassNameDelegate;
      private GetWindowRectangleCallback _getWindowRectangleCallback;
      private GetWindowRectangleConverted _getWindowRectangleRectangleDelegate;
      private LoggingCallback _loggingCallback;
      private LoggingCallbackConverted _loggingCallbackDelegate;
      private LoggingCallbackWideConverted _loggingCallbackWideDelegate;
      private EnumerateWindowsCallback _enumerateWindowsCallback;
      private EnumerateWindowsConverted _enumerateWindowsDelegate;
      private OnEventProcessedCallback _eventProcessedCallback;
      
      /// <summary>
      /// Passes the event code and window handle straight to the native cache; the IntPtr is
      /// reinterpreted as a pointer to HWND__.
      /// </summary>
      public unsafe void PushWindowsEvent(uint windowsEvent, IntPtr hwnd)
      {
         NativeModule.CachePushWindowsEvent(_windowsCache, windowsEvent, (HWND__*)hwnd.ToPointer());
      }

      /// <summary>
      /// Runs the native destroy before freeing the memory, and only when the pointer is non-null.
      /// The pointer is then reset to null, so a repeat call skips this block.
      /// </summary>
      private unsafe void ReleaseResources()
      {
         Cache* windows_cache;
         Cache* ptr;
         
         ptr = _windowsCache;
         if (ptr != null)
         {
            windows_cache = ptr;
            NativeModule.CacheDestroy(windows_cache);
            // A sized delete of 8 bytes, which is the Size declared for the Cache struct.
            NativeModule.delete((void*)windows_cache, 8ul);
            _windowsCache = (Cache*) 0L;
         }
         // The delegates are dropped only after the native cache has been destroyed, so each one
         // stays reachable until the cache is torn down.
         if (_loggingCallbackWideDelegate != null)
            _loggingCallbackWideDelegate = null;
         if (_loggingCallbackDelegate != null)
            _loggingCallbackDelegate = null;
         if (_loggingCallback != null)
            _loggingCallback = null;
         if (_enumerateWindowsDelegate != null)
            _enumerateWindowsDelegate = null;
         if (_enumerateWindowsCallback != null)
            _enumerateWindowsCallback = null;
         if (_eventProcessedCallback != null)
            _eventProcessedCallback = null;
         if (_getWindowRectangleRectangleDelegate != null)
            _getWindowRectangleRectangleDelegate = null;
         if (_getWindowRectangleCallback != null)
            _getWindowRectangleCallback = null;
         if (_getWindowClassNameDelegate != null)
            _getWindowClassNameDelegate = null;
         if (_getWindowClassName != null)
            _getWindowClassName = null;
         if (_getWindowManagedDelegate != null)
            _getWindowManagedDelegate = null;
         if (_getWindowInfoCallback != null)
            _getWindowInfoCallback = null;
         if (_getWindowFromPoint != null)
            _getWindowFromPoint = null;
         if (_cacheUpdatedCallback != null)
            _cacheUpdatedCallback = null;
         if (_activeSamplingStateChangedCallback != null)
            _activeSamplingStateChangedCallback = null;
         if (_cacheCallback != null)
            _cacheCallback = null;
      }

      /// <summary>
      /// U1 marshals the bool result as a single byte; the two queries below do the same.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public unsafe bool IsRunning()
      {
         // After Dispose, _windowsCache is null, and that null pointer is what gets passed here.
         return NativeModule.CacheIsRunning(_windowsCache);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public unsafe bool GetActiveSamplingState()
      {
         return NativeModule.CacheGetActiveSamplingState(_windowsCache);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public unsafe bool Invalidated()
      {
         return NativeModule.CacheInvalidated(_windowsCache);
      }

      /// <summary>
      /// Copies a null-terminated 8-bit native string into a managed string and forwards it with
      /// its log type. When no logging callback is set, the message pointer is never read.
      /// </summary>
      private unsafe void LoggingCallbackConverter(uint logType, sbyte* message)
      {
         if (_loggingCallback != null)
         {
            string messageAsManaged;
            
            messageAsManaged = new string(message);
            _loggingCallback(logType, messageAsManaged);
         }
      }

      /// <summary>
      /// Works like the 8-bit converter but reads a null-terminated UTF-16 string; both converters
      /// feed the single _loggingCallback.
      /// </summary>
      private unsafe void LoggingCallbackWideConverter(uint logType, char* message)
      {
         if (_loggingCallback != null)
         {
            string messageAsManaged;
            
            messageAsManaged = new string(message);
            _loggingCallback(logType, messageAsManaged);
         }
      }

      /// <summary>
      /// With true, releases the native cache and the delegates; with false, nothing is released.
      /// </summary>
      protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
      {
         if (A_0)
            ReleaseResources();
      }

      /// <summary>
      /// SuppressFinalize keeps a finalizer from running once the resources have been released
      /// here.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}

namespace std
{
   /// <summary>
   /// 16 bytes of opaque storage for a native exception pointer; copying and destroying it are done
   /// by native functions that take raw pointers.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
   internal struct exception_ptr
   {
      private long _storage;

      [SpecialName]
      public static unsafe void CopyExceptionPtr(exception_ptr* A_0, exception_ptr* A_1)
      {
         NativeModule.__ExceptionPtrCopy((void*)A_0, (void*)A_1);
      }

      [SpecialName]
      public static unsafe void DestroyExceptionPtr(exception_ptr* A_0)
      {
         NativeModule.__ExceptionPtrDestroy((void*)A_0);
      }
   }
}

namespace OpenMpSupport
{
   /// <summary>
   /// A Stack of EventHandlers that run when the domain unloads or the process exits. A Stack
   /// enumerates newest first, so handlers run in the reverse order of their AddHandler calls.
   /// Every access goes through the static lock.
   /// </summary>
   internal class ModuleUninitializer: Stack
   {
      private static object @lock;

      internal static ModuleUninitializer _ModuleUninitializer;

      [SecuritySafeCritical]
      internal void AddHandler(EventHandler handler)
      {
         bool monitorTaken;
         
         // monitorTaken tells the finally block whether Enter actually took the lock, so Exit is
         // called only when the lock is held.
         monitorTaken = false;
         RuntimeHelpers.PrepareConstrainedRegions();
         try
         {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref monitorTaken);
            // Prepares the handler in advance so it can later run inside the constrained region in
            // SingletonDomainUnload.
            RuntimeHelpers.PrepareDelegate((Delegate)handler);
            Push(handler);
         }
         finally
         {
            if (monitorTaken)
               Monitor.Exit(@lock);
         }
      }

      /// <summary>
      /// Creates the lock before the singleton, so both AddHandler and the unload path find it set.
      /// </summary>
      [SecurityCritical]
      static ModuleUninitializer()
      {
         @lock = new object();
         _ModuleUninitializer = new ModuleUninitializer();
      }

      [SecuritySafeCritical]
      private ModuleUninitializer()
      {
         EventHandler handler;
         
         // One handler instance is attached to both DomainUnload and ProcessExit.
         handler = SingletonDomainUnload;
         AppDomain.CurrentDomain.DomainUnload += handler;
         AppDomain.CurrentDomain.ProcessExit += handler;
      }

      [PrePrepareMethod]
      [SecurityCritical]
      private void SingletonDomainUnload(object source, EventArgs arguments)
      {
         bool monitorTaken;
         IEnumerator enumerator;
         IDisposable enumeratorAsIDisposable;

         monitorTaken = false;
         RuntimeHelpers.PrepareConstrainedRegions();
         try
         {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref monitorTaken);
            enumerator = GetEnumerator();
            try
            {
               // If a handler throws, the loop ends, but the finally blocks still dispose the
               // enumerator and release the lock.
               while (enumerator.MoveNext())
                  ((EventHandler)enumerator.Current).Invoke(source, arguments);
            }
            finally
            {
               enumeratorAsIDisposable = enumerator as IDisposable;
               if (enumeratorAsIDisposable != null)
                  enumeratorAsIDisposable.Dispose();
            }
         }
         finally
         {
            if (monitorTaken)
               Monitor.Exit(@lock);
         }
      }
   }

   [Serializable]
   internal class OpenMPWithMultipleAppdomainsException: Exception
   {
      /// <summary>
      /// Restores the exception from serialized data, which the Serializable attribute needs.
      /// </summary>
      protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context): base(info, context)
      {
      }

      public OpenMPWithMultipleAppdomainsException()
      {
      }
   }
}

/// <summary>
/// The StructLayout Size fixes this struct at 35 bytes, although only one 8-byte long is declared;
/// the rest is opaque space sized for a native type. The NativeBlob structs below follow the same
/// pattern, with the size in their names.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 35), NativeCppClass, UnsafeValueType]
internal struct NativeBlob35
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36), NativeCppClass, UnsafeValueType]
internal struct NativeBlob36
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 37), NativeCppClass, UnsafeValueType]
internal struct NativeBlob37
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 38), NativeCppClass, UnsafeValueType]
internal struct NativeBlob38
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 39), NativeCppClass, UnsafeValueType]
internal struct NativeBlob39
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass, UnsafeValueType]
internal struct NativeBlob40
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 41), NativeCppClass, UnsafeValueType]
internal struct NativeBlob41
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 42), NativeCppClass, UnsafeValueType]
internal struct NativeBlob42
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 43), NativeCppClass, UnsafeValueType]
internal struct NativeBlob43
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44), NativeCppClass, UnsafeValueType]
internal struct NativeBlob44
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47), NativeCppClass, UnsafeValueType]
internal struct NativeBlob47
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 49), NativeCppClass, UnsafeValueType]
internal struct NativeBlob49
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 50), NativeCppClass, UnsafeValueType]
internal struct NativeBlob50
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 51), NativeCppClass, UnsafeValueType]
internal struct NativeBlob51
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 52), NativeCppClass, UnsafeValueType]
internal struct NativeBlob52
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 62), NativeCppClass, UnsafeValueType]
internal struct NativeBlob62
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 66), NativeCppClass, UnsafeValueType]
internal struct NativeBlob66
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 67), NativeCppClass, UnsafeValueType]
internal struct NativeBlob67
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 68), NativeCppClass, UnsafeValueType]
internal struct NativeBlob68
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 85), NativeCppClass, UnsafeValueType]
internal struct NativeBlob85
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 88), NativeCppClass, UnsafeValueType]
internal struct NativeBlob88
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 90), NativeCppClass, UnsafeValueType]
internal struct NativeBlob90
{
   private long _storage;
}

/// <summary>
/// The same pattern with a 4-byte int field: Size 20 gives 20 bytes in total.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20), NativeCppClass]
internal struct NativeInt20
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44), NativeCppClass]
internal struct NativeInt44
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 20), NativeCppClass]
internal struct NativeInt20Alt
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28), NativeCppClass]
internal struct NativeInt28
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36), NativeCppClass]
internal struct NativeInt36
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44), NativeCppClass]
internal struct NativeInt44Alt
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 52), NativeCppClass]
internal struct NativeInt52
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 76), NativeCppClass]
internal struct NativeInt76
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 12), NativeCppClass]
internal struct NativeInt12
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 84), NativeCppClass]
internal struct NativeInt84
{
   private int _storage;
}

/// <summary>
/// 8 bytes, the size that ShotgunBridge passes when it deletes the cache.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct Cache
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct CustomCallbacks
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 64), NativeCppClass]
internal struct EHExceptionRecord
{
   private long _storage;

   [StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass, CLSCompliant(false)]
   public struct EHParameters
   {
      private long _storage;
   }
}

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
public struct EnumeratedWindowsContainer
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
internal struct EventCallbacks
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
public struct NativeInt16
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct HDC__
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct HINSTANCE__
{
   private int _storage;
}

/// <summary>
/// A 4-byte opaque window handle type; ShotgunBridge casts IntPtr values to pointers to it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct HWND__
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
internal struct NativeBlob40Alt
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct ICLRRuntimeHost
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct ICorRuntimeHost
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct IUnknown
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct LogCallbacks
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 104), NativeCppClass, UnsafeValueType]
internal struct MaskedWindowInfo
{
   private long _storage;
}

/// <summary>
/// Declared with an int field but Size 56, the same total as WindowInfo, which uses a long field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass, UnsafeValueType]
internal struct PointModel
{
   private int _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass, UnsafeValueType]
public struct WindowInfo
{
   private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct _CUSTOM_SYSTEM_EVENT_TRIGGER_CONFIG
{
   private long _storage;
}
