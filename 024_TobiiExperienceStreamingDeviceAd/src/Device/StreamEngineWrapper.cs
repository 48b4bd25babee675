/*
 * Wraps one native Stream Engine device context and exposes its queries, settings, calibration and
 * stream subscriptions as methods that return a ResultCode. Three nested wrappers (Partner,
 * Internal, Experimental) hold a reference to the outer instance and route all their native calls
 * through its private Invoke. Invoke serializes native calls under a single lock, except the two
 * callback-pump methods. It refuses calls once the context is destroyed or a connection failure
 * has been recorded, and logs slow calls. On a connection failure it reconnects once and retries,
 * otherwise it marks the wrapper failed and raises ConnectionFailed. Subscriptions wrap user
 * callbacks in callback objects bound to one of five ICaller instances, and Dispose destroys the
 * context under the lock before disposing those callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.Caller;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Experience.Streaming.DeviceAdapter.Camera;
using Tobii.Experience.Streaming.DeviceAdapter.Device.Extensions;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Experience.Streaming.DeviceAdapter.TrackedEyes;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
  /// <summary>
  /// Native calls go through Invoke, so every public method returns ResultCode.Internal instead of
  /// touching the device once the context is zero or _connectionError is set.
  /// </summary>
  internal class StreamEngineWrapper : IStreamEngineWrapper, IDisposable
  {
    /// <summary>
    /// Native device handle owned by this instance: Dispose destroys it and sets it to IntPtr.Zero,
    /// which InvokeImpl and Reconnect treat as "no device".
    /// </summary>
    private IntPtr _context;
    /// <summary>
    /// Serializes Invoke calls made with takeLock true, Reconnect and Dispose. Monitor locks are
    /// reentrant, so Reconnect can take it again from inside InvokeImpl on the same thread.
    /// </summary>
    private readonly Object _contextLock;
    /// <summary>
    /// Each of these fields holds the callback object from the most recent successful subscribe to
    /// that stream, keeping it referenced after the subscribe method returns while native code may
    /// still call it. A failed subscribe leaves the previous object in place.
    /// </summary>
    private HeadPoseCallbackObject _headPoseCallbackObject;
    private UserPresenceCallbackObject _userPresenceCallbackObject;
    private GazeDataCallbackObject _gazeDataCallbackObject;
    private DisplayAreaNotificationCallbackObject _displayAreaNotificationCallbackObject;
    private UserPositionGuideCallbackObject _userPositionGuideCallbackObject;
    private DisplayIdCallbackObject _displayIdCallbackObject;
    /// <summary>
    /// Set only by InvokeImpl, after a connection failure that one reconnect and retry could not
    /// clear; nothing in this class resets it. It is volatile because WaitForCallbacks and
    /// ProcessCallbacks read it without holding _contextLock.
    /// </summary>
    private volatile bool _connectionError;
    /// <summary>
    /// Five callers, each created once by the factory. Gaze has its own; head pose, low-frequency
    /// head position and low-frequency head rotation share _headPoseCaller; multi-face and 3D
    /// facial landmarks each have their own; every other stream shares _miscCaller. Dispose
    /// disposes all five.
    /// </summary>
    private readonly ICaller _gazeCaller;
    private readonly ICaller _headPoseCaller;
    private readonly ICaller _miscCaller;
    private readonly ICaller _multiFaceCaller;
    private readonly ICaller _facialLandmarkCaller;

    /// <summary>
    /// Partner, Internal and Experimental are built once in the constructor around this instance.
    /// They share its lock, connection state and reconnect logic.
    /// </summary>
    public IStreamEnginePartnerWrapper Partner { get; private set; }

    public IStreamEngineInternalWrapper Internal { get; private set; }

    public IStreamEngineExperimentalWrapper Experimental { get; private set; }

    /// <summary>
    /// Raised at most once per failure sequence, after _connectionError is set, so handlers see a
    /// wrapper that already rejects further calls.
    /// </summary>
    public event EventHandler ConnectionFailed;

    /// <summary>
    /// Takes an already created device context and becomes responsible for destroying it in
    /// Dispose. The nested wrappers receive `this` before the callers are created, which is
    /// harmless because their constructors only store the reference.
    /// </summary>
    public StreamEngineWrapper(IntPtr context, ICallerFactory callerFactory)
    {
      _context = context;
      _contextLock = new Object();
      Partner = new StreamEnginePartnerWrapper(this);
      Internal = new StreamEngineInternalWrapper(this);
      Experimental = new StreamEngineExperimentalWrapper(this);

      _gazeCaller = callerFactory.Create();
      _headPoseCaller = callerFactory.Create();
      _miscCaller = callerFactory.Create();
      _multiFaceCaller = callerFactory.Create();
      _facialLandmarkCaller = callerFactory.Create();

      this.LogDebug($"Created new wrapper");
    }

    /// <summary>
    /// Takes the lock itself. When called from InvokeImpl under a locked Invoke, the thread already
    /// holds the lock, so this nests rather than deadlocks. It does not check _connectionError, so
    /// it can still run after the wrapper has been marked failed.
    /// </summary>
    public ResultCode Reconnect()
    {
      lock (_contextLock)
      {
        if (_context == IntPtr.Zero)
        {
          return ResultCode.Internal;
        }

        var errorCode = Interop.tobii_device_reconnect(_context);
        return errorCode.ToResultCode();
      }
    }

    /// <summary>
    /// Invoked with takeLock false, so a thread blocked here waiting for device data does not stop
    /// other threads from issuing locked calls. The context is passed as a one-element array, and
    /// InvokeImpl skips the slow-call warning for this method because blocking is its normal
    /// behaviour.
    /// </summary>
    public ResultCode WaitForCallbacks()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_wait_for_callbacks(new[] { _context });
        return errorCode.ToResultCode();
      }, false);
    }

    /// <summary>
    /// Also skips the lock, so the registered callbacks, and through them the ICaller instances,
    /// run on the calling thread without holding _contextLock.
    /// </summary>
    public ResultCode ProcessCallbacks()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_device_process_callbacks(_context);
        return errorCode.ToResultCode();
      }, false);
    }

    /// <summary>
    /// Goes through the locked Invoke path. A connection failure here triggers the same
    /// reconnect-and-retry handling as any other call.
    /// </summary>
    public ResultCode UpdateTimeSync()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_update_timesync(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// A C# lambda cannot use an out parameter, so the native result lands in a captured local and
    /// is copied out afterwards. If Invoke returns before calling the lambda, for example after
    /// Dispose, supported is false.
    /// </summary>
    public ResultCode CapabilitySupported(SEC_CapabilityType capability, out Boolean supported)
    {
      Boolean isSupported = false;
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_capability_supported(_context, capability.to_tobii_capability_t(), out isSupported);
        return errorCode.ToResultCode();
      });
      supported = isSupported;
      return resultCode;
    }

    /// <summary>
    /// Same capture pattern as CapabilitySupported; supported stays false whenever the native call
    /// did not run.
    /// </summary>
    public ResultCode StreamSupported(SEC_StreamType stream, out Boolean supported)
    {
      Boolean isSupported = false;
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_stream_supported(_context, stream.to_tobii_stream_t(), out isSupported);
        return errorCode.ToResultCode();
      });
      supported = isSupported;
      return resultCode;
    }

    /// <summary>
    /// Makes two separate Invoke calls, releasing the lock between them. The first result is
    /// converted with an empty internal-info struct, so deviceInfo holds the basic fields even if
    /// the public query fails or the internal query is never made. It is rebuilt with the internal
    /// fields only after the first call succeeds, and the second call's result code is returned.
    /// </summary>
    public ResultCode GetDeviceInfo(out DeviceInfo deviceInfo)
    {
      var device_info = new tobii_device_info_t();
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_get_device_info(_context, out device_info);
        return errorCode.ToResultCode();
      });
      deviceInfo = device_info.ToDeviceInfo(new InternalInterop.tobii_device_info_internal_t());

      if (resultCode != ResultCode.Success)
      {
        return resultCode;
      }

      var internal_device_info = new InternalInterop.tobii_device_info_internal_t();
      resultCode = Invoke(() =>
      {
        var errorCode = InternalInterop.tobii_get_device_info_internal(_context, out internal_device_info);
        return errorCode.ToResultCode();
      });
      deviceInfo = device_info.ToDeviceInfo(internal_device_info);
      return resultCode;
    }

    /// <summary>
    /// The out value is always converted, so on failure the caller receives whatever ToDisplayArea
    /// makes of a default struct; check the result code before using it.
    /// </summary>
    public ResultCode GetDisplayArea(out DisplayArea displayArea)
    {
      var display_area = new tobii_display_area_t();
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_get_display_area(_context, out display_area);
        return errorCode.ToResultCode();
      });
      displayArea = display_area.ToDisplayArea();
      return resultCode;
    }

    public ResultCode SetDisplayArea(DisplayArea displayArea)
    {
      // The managed-to-native conversion happens before Invoke, outside the lock, and the struct
      // is passed by ref.
      var tobiiDisplayArea = displayArea.to_tobii_display_area_t();
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_set_display_area(_context, ref tobiiDisplayArea);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// display_id stays null when Invoke returns before the lambda runs, and that null still
    /// reaches DisplayId.Parse.
    /// </summary>
    public ResultCode GetDisplayId(out DisplayId displayId)
    {
      var display_id = (string)null;
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_get_display_id(_context, out display_id);
        return errorCode.ToResultCode();
      });
      displayId = DisplayId.Parse(display_id);
      return resultCode;
    }

    public ResultCode SetDisplayId(DisplayId displayId)
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_set_display_id(_context, displayId.DisplayIdString);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// The out geometry is converted from the struct whether or not the native call succeeded.
    /// </summary>
    public ResultCode GetMountingGeometry(out EyetrackerMountingGeometry geometry)
    {
      var mounting_geometry = new tobii_geometry_mounting_t();
      var resultCode = Invoke(() =>
      {
        var errorCode = Interop.tobii_get_geometry_mounting(_context, out mounting_geometry);
        return errorCode.ToResultCode();
      });

      geometry = mounting_geometry.ToEyetrackerMountingGeometry();
      return resultCode;
    }

    /// <summary>
    /// This is the subscribe pattern every stream below repeats. Build a callback object bound to a
    /// caller, pass its Callback to native code under Invoke, and store the object only if the
    /// result is Success. userData defaults to IntPtr.Zero and is handed to the native subscribe
    /// unchanged.
    /// </summary>
    public ResultCode HeadPoseSubscribe(Action<HeadPoseData> callback, IntPtr userData = new IntPtr())
    {
      HeadPoseCallbackObject headPoseCallbackObject = new HeadPoseCallbackObject(callback, _headPoseCaller);
      var result = Invoke(() =>
      {
        var errorCode = Interop.tobii_head_pose_subscribe(_context, headPoseCallbackObject.Callback, userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _headPoseCallbackObject = headPoseCallbackObject;
      }
      return result;
    }

    /// <summary>
    /// Only tells the native side to stop. The stored callback object stays in its field.
    /// </summary>
    public ResultCode HeadPoseUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_head_pose_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Bound to the shared _miscCaller, as are display area, display id and user position guide
    /// below.
    /// </summary>
    public ResultCode UserPresenceSubscribe(Action<UserPresenceData> callback, IntPtr userData = new IntPtr())
    {
      UserPresenceCallbackObject userPresenceCallbackObject = new UserPresenceCallbackObject(callback, _miscCaller);
      var result = Invoke(() =>
      {
        var errorCode = Interop.tobii_user_presence_subscribe(_context, userPresenceCallbackObject.Callback, userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _userPresenceCallbackObject = userPresenceCallbackObject;
      }
      return result;
    }

    public ResultCode UserPresenceUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_user_presence_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Gaze is the only stream bound to _gazeCaller.
    /// </summary>
    public ResultCode GazeDataSubscribe(Action<GazeData> callback, IntPtr userData = new IntPtr())
    {
      GazeDataCallbackObject gazeDataCallbackObject = new GazeDataCallbackObject(callback, _gazeCaller);
      var result = Invoke(() =>
      {
        var errorCode = Interop.tobii_gaze_data_subscribe(_context, gazeDataCallbackObject.Callback, userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _gazeDataCallbackObject = gazeDataCallbackObject;
      }
      return result;
    }

    public ResultCode GazeDataUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_gaze_data_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Display area changes are subscribed through the general native notifications subscription.
    /// </summary>
    public ResultCode DisplayAreaNotificationsSubscribe(Action<DisplayArea> callback, IntPtr userData = new IntPtr())
    {
      DisplayAreaNotificationCallbackObject displayAreaNotificationCallbackObject =
        new DisplayAreaNotificationCallbackObject(callback, _miscCaller);
      var result = Invoke(() =>
      {
        var errorCode =
          Interop.tobii_notifications_subscribe(
            _context,
            displayAreaNotificationCallbackObject.Callback,
            userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _displayAreaNotificationCallbackObject = displayAreaNotificationCallbackObject;
      }
      return result;
    }

    public ResultCode DisplayAreaNotificationsUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_notifications_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Same pattern as the other subscriptions, bound to _miscCaller.
    /// </summary>
    public ResultCode DisplayIdSubscribe(Action<DisplayId> callback, IntPtr userData = new IntPtr())
    {
      DisplayIdCallbackObject displayIdCallbackObject = new DisplayIdCallbackObject(callback, _miscCaller);
      var result = Invoke(() =>
      {
        var errorCode =
         Interop.tobii_display_id_subscribe(
           _context,
           displayIdCallbackObject.Callback,
           userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _displayIdCallbackObject = displayIdCallbackObject;
      }
      return result;
    }

    public ResultCode DisplayIdUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_display_id_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Same subscribe-and-store-on-success pattern as the other streams.
    /// </summary>
    public ResultCode UserPositionGuideSubscribe(Action<UserPositionGuideData> callback, IntPtr userData = new IntPtr())
    {
      UserPositionGuideCallbackObject userPositionGuideCallbackObject = new UserPositionGuideCallbackObject(callback, _miscCaller);
      var result = Invoke(() =>
      {
        var errorCode = Interop.tobii_user_position_guide_subscribe(_context, userPositionGuideCallbackObject.Callback, userData);
        return errorCode.ToResultCode();
      });
      if (result == ResultCode.Success)
      {
        _userPositionGuideCallbackObject = userPositionGuideCallbackObject;
      }
      return result;
    }

    public ResultCode UserPositionGuideUnsubscribe()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_user_position_guide_unsubscribe(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Convert.ToSingle narrows the point's X and Y to the floats the native 2D collect call takes.
    /// </summary>
    public ResultCode CalibrationCollectData(Vector2 point2D)
    {
      return Invoke(() =>
      {
        var errorCode =
          Interop.tobii_calibration_collect_data_2d(_context, Convert.ToSingle(point2D.X), Convert.ToSingle(point2D.Y));
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// The enabled eyes are mapped to the native enum before the call.
    /// </summary>
    public ResultCode CalibrationStart(TrackedEyes.TrackedEyes eyes)
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_calibration_start(_context, eyes.to_tobii_enabled_eye_t());
        return errorCode.ToResultCode();
      });
    }

    public ResultCode CalibrationStop()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_calibration_stop(_context);
        return errorCode.ToResultCode();
      });
    }

    public ResultCode CalibrationClear()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_calibration_clear(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Like the other calibration steps, this is a single locked native call whose error code is
    /// mapped straight to a ResultCode.
    /// </summary>
    public ResultCode CalibrationComputeAndApply()
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_calibration_compute_and_apply(_context);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// calibration_data starts as an empty array, so calibration is empty rather than null when the
    /// native call never runs.
    /// </summary>
    public ResultCode CalibrationRetrieve(out byte[] calibration)
    {
      var calibration_data = new byte[0];
      ResultCode resultCode = Invoke(() =>
      {
        var errorCode =
          Interop.tobii_calibration_retrieve(_context, out calibration_data);
        return errorCode.ToResultCode();
      });
      calibration = calibration_data;
      return resultCode;
    }

    public ResultCode CalibrationApply(byte[] calibration)
    {
      return Invoke(() =>
      {
        var errorCode = Interop.tobii_calibration_apply(_context, calibration);
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// Mirrors CalibrationCollectData, with the same float narrowing for the point.
    /// </summary>
    public ResultCode CalibrationDiscardData(Vector2 point2D)
    {
      return Invoke(() =>
      {
        var errorCode =
          Interop.tobii_calibration_discard_data_2d(_context, Convert.ToSingle(point2D.X), Convert.ToSingle(point2D.Y));
        return errorCode.ToResultCode();
      });
    }

    /// <summary>
    /// stimulusPoints is converted from the struct even when the result is a failure.
    /// </summary>
    public ResultCode CalibrationGetStimulusPoints(out ICalibrationStimulusPoints stimulusPoints)
    {
      var stimulus_points = new tobii_calibration_stimulus_points_t();
      ResultCode resultCode = Invoke(() =>
      {
        var errorCode =
          Interop.tobii_calibration_stimulus_points_get(_context, out stimulus_points);
        return errorCode.ToResultCode();
      });
      stimulusPoints = stimulus_points.ToCalibrationStimulusPoints();
      return resultCode;
    }

    /// <summary>
    /// Copies the managed bytes into an unmanaged buffer of the same length and asks native code to
    /// parse it. Native code calls the inline delegate for each point it reports, appending the
    /// point position and each eye's status and mapping to calibrationPoints. Allocation and copy
    /// exceptions are turned into result codes, and calibrationPointsResult is returned even when
    /// it holds no points.
    /// </summary>
    public ResultCode CalibrationParse(byte[] calibration, out ICalibrationPoints calibrationPointsResult)
    {
      var calibrationPoints = new CalibrationPoints();
      var resultCode = Invoke(() =>
      {
        try
        {
          // Marshal.AllocHGlobal throws OutOfMemoryException when it cannot allocate, which the
          // first catch below maps to AllocationFailed.
          var calibrationData = Marshal.AllocHGlobal(calibration.Length);
          Marshal.Copy(calibration, 0, calibrationData, calibration.Length);
          // The buffer length is passed as an IntPtr-sized value, e.g. a 512-byte array becomes
          // new IntPtr(512).
          var errorCode = Interop.tobii_calibration_parse(_context, calibrationData,
            new IntPtr(calibration.Length), delegate(ref tobii_calibration_point_data_t p, IntPtr user_data)
            {
              calibrationPoints.AddPoint(
                Mapper.ToVector2(p.point_xy),
                p.left_status.ToStatus(), Mapper.ToVector2(p.left_mapping_xy),
                p.right_status.ToStatus(), Mapper.ToVector2(p.right_mapping_xy));
            }, IntPtr.Zero);
          // The unmanaged buffer is freed as soon as parsing returns, so the native side must not
          // keep the pointer past this call.
          Marshal.FreeHGlobal(calibrationData);
          return errorCode.ToResultCode();
        }
        catch (OutOfMemoryException)
        {
          return ResultCode.AllocationFailed;
        }
        catch (ArgumentNullException)
        {
          return ResultCode.InvalidParameter;
        }
        catch (ArgumentOutOfRangeException)
        {
          return ResultCode.InvalidParameter;
        }
      });
      calibrationPointsResult = calibrationPoints;
      return resultCode;
    }

    /// <summary>
    /// CallerMemberName fills memberName with the public method that called Invoke, e.g.
    /// "PauseDevice" for calls from the nested wrappers, which the slow-call log and the
    /// WaitForCallbacks exclusion rely on. takeLock false is used only by WaitForCallbacks and
    /// ProcessCallbacks.
    /// </summary>
    private ResultCode Invoke(Func<ResultCode> func, bool takeLock = true, [CallerMemberName] string memberName = "")
    {
      if (!takeLock)
      {
        return InvokeImpl(func, memberName);
      }

      lock (_contextLock)
      {
        return InvokeImpl(func, memberName);
      }
    }

    /// <summary>
    /// Guard checks run first, then the timed call, then connection-failure handling. Only
    /// ConnectionFailed and ConnectionFailedDriver trigger a reconnect; every other code, success
    /// or failure, is returned as is.
    /// </summary>
    private ResultCode InvokeImpl(Func<ResultCode> func, String memberName = "")
    {
      // A zero context means Dispose has run, so Internal is returned without touching native
      // code.
      if (_context == IntPtr.Zero)
      {
        return ResultCode.Internal;
      }

      // Once a failed reconnect has set the flag, every later call on this wrapper and its nested
      // wrappers ends here.
      if (_connectionError)
      {
        this.LogDebug("Invoke canceled, reason: pending shutdown");
        return ResultCode.Internal;
      }

      var stopwatch = new Stopwatch();

      stopwatch.Start();
      var resultCode = func.Invoke();
      stopwatch.Stop();

      // Only calls longer than 30 ms are logged. A 45 ms GetDisplayArea logs "Warning!
      // GetDisplayArea took 45ms", while WaitForCallbacks is never logged however long it blocks.
      if (stopwatch.ElapsedMilliseconds > 30 && memberName != nameof(WaitForCallbacks))
      {
        this.LogDebug($"Warning! {memberName} took {stopwatch.ElapsedMilliseconds}ms");
      }

      if (resultCode == ResultCode.ConnectionFailed || resultCode == ResultCode.ConnectionFailedDriver)
      {
        // On an unlocked path, from ProcessCallbacks, Reconnect acquires the lock here; on a
        // locked path this thread already holds it.
        this.LogInfo("Initiating reconnection of device");
        var reconnectResultCode = Reconnect();
        if (reconnectResultCode == ResultCode.Success)
        {
          this.LogInfo("Reconnect succeeded, retrying");
          // The same lambda is retried exactly once. Any result other than the two
          // connection-failure codes, including other errors, is returned directly.
          resultCode = func.Invoke();
          if (resultCode != ResultCode.ConnectionFailed && resultCode != ResultCode.ConnectionFailedDriver)
          {
            return resultCode;
          }
        }

        // Reached when the reconnect failed, or when it succeeded but the retry failed to connect
        // again. The flag is set before the event fires, so no further calls reach the device.
        _connectionError = true;
        // BeginInvoke queues the handlers asynchronously, so this thread, possibly still holding
        // _contextLock, does not wait for them.
        ConnectionFailed?.BeginInvoke(this, EventArgs.Empty, null, null);
        this.LogInfo($"Reconnect failed, reason: {resultCode}");
        // This returns the reconnect result when the reconnect failed, and the retry's result when
        // the reconnect succeeded but the retry failed.
        return reconnectResultCode == ResultCode.Success ? resultCode : reconnectResultCode;
      }

      return resultCode;
    }

    /// <summary>
    /// The context is destroyed under the lock, so no locked Invoke can run against it at the same
    /// time. A second call only logs that the context is already gone. The callers are disposed
    /// after the lock is released, on every call.
    /// </summary>
    public void Dispose()
    {
      lock (_contextLock)
      {
        this.LogDebug($"Disposing wrapper{_context}");
        if (_context != IntPtr.Zero)
        {
          Interop.tobii_device_destroy(_context);
          _context = IntPtr.Zero;
        }
        else
        {
          this.LogDebug($"Wrapper context already destroyed{_context}");
        }
      }

      _gazeCaller.Dispose();
      _headPoseCaller.Dispose();
      _miscCaller.Dispose();
      _multiFaceCaller.Dispose();
      _facialLandmarkCaller.Dispose();
    }

    /// <summary>
    /// Holds no lock or state of its own beyond the stored callback objects. Every call goes
    /// through the outer Invoke, so it shares the lock, the connection-failure flag and the
    /// reconnect handling, and as a nested class it can read the outer private _context and caller
    /// fields.
    /// </summary>
    public class StreamEnginePartnerWrapper : IStreamEnginePartnerWrapper
    {
      private StreamEngineWrapper _sew;
      private LowFreqHeadPositionCallbackObject _lowFreqHeadPositionCallbackObject;
      private PresenceCallbackObject _presenceCallbackObject;
      private SecondaryCameraImageCallbackObject _secondaryCameraImageCallbackObject;
      private FacialLandmarks3dCallbackObject _facialLandmarks3dCallbackObject;

      public StreamEnginePartnerWrapper(StreamEngineWrapper streamEngineWrapper)
      {
        _sew = streamEngineWrapper;
      }

      /// <summary>
      /// The locked Invoke path and its connection-failure handling apply to pause, as they do to
      /// every other call here.
      /// </summary>
      public ResultCode PauseDevice()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_pause_device(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      public ResultCode ResumeDevice()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_resume_device(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Uses the same out-via-captured-local pattern as the outer CapabilitySupported, defaulting
      /// to false.
      /// </summary>
      public ResultCode InternalCapabilitySupported(SEC_InternalCapabilityType capability, out Boolean supported)
      {
        Boolean isSupported = false;
        var resultCode = _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_internal_capability_supported(_sew._context, capability.to_tobii_internal_capability_t(), out isSupported);
          return errorCode.ToResultCode();
        });
        supported = isSupported;
        return resultCode;
      }

      public ResultCode InternalStreamSupported(SEC_InternalStreamType stream, out Boolean supported)
      {
        Boolean isSupported = false;
        var resultCode = _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_internal_stream_supported(_sew._context, stream.to_tobii_internal_stream_t(), out isSupported);
          return errorCode.ToResultCode();
        });
        supported = isSupported;
        return resultCode;
      }

      /// <summary>
      /// Bound to _headPoseCaller, shared with the head pose stream and the experimental
      /// low-frequency head rotation stream.
      /// </summary>
      public ResultCode LowFreqHeadPositionSubscribe(Action<LowFreqHeadPositionData> callback, IntPtr userData = new IntPtr())
      {
        LowFreqHeadPositionCallbackObject lowFreqHeadPositionCallbackObject = new LowFreqHeadPositionCallbackObject(callback, _sew._headPoseCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_low_frequency_head_position_subscribe(_sew._context, lowFreqHeadPositionCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _lowFreqHeadPositionCallbackObject = lowFreqHeadPositionCallbackObject;
        }
        return result;
      }

      public ResultCode LowFreqHeadPositionUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_low_frequency_head_position_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Bound to _miscCaller; stored only on a successful subscribe.
      /// </summary>
      public ResultCode PresenceSubscribe(Action<PresenceData> callback, IntPtr userData = new IntPtr())
      {
        PresenceCallbackObject presenceCallbackObject = new PresenceCallbackObject(callback, _sew._miscCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_presence_subscribe(_sew._context, presenceCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _presenceCallbackObject = presenceCallbackObject;
        }
        return result;
      }

      public ResultCode PresenceUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = PartnerInterop.tobii_presence_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Same pattern as the other subscriptions, bound to _miscCaller.
      /// </summary>
      public ResultCode SecondaryCameraImageSubscribe(
        Action<CameraData> callback,
        IntPtr userData = new IntPtr())
      {
        SecondaryCameraImageCallbackObject secondaryCameraImageCallbackObject =
          new SecondaryCameraImageCallbackObject(
            callback,
            _sew._miscCaller);
        var result =
          _sew.Invoke(() =>
          {
            var errorCode =
              PartnerInterop.tobii_secondary_camera_image_subscribe(
                _sew._context,
                secondaryCameraImageCallbackObject.Callback,
                userData);
            return errorCode.ToResultCode();
          });
        if (result == ResultCode.Success)
        {
          _secondaryCameraImageCallbackObject = secondaryCameraImageCallbackObject;
        }
        return result;
      }

      public ResultCode SecondaryCameraImageUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode =
            PartnerInterop.tobii_secondary_camera_image_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Enumerates the landmark groups first and hands them to the callback object, so the
      /// callback can interpret incoming landmark data. If enumeration fails, its code is returned
      /// and no subscribe is attempted. Enumeration and subscribe are separate Invoke calls, so the
      /// lock is released between them.
      /// </summary>
      public ResultCode FacialLandmark3dSubscribe(Action<FacialLandmarks3dData> callback, IntPtr userData = new IntPtr())
      {
        var resultCode = FacialLandmarkGroupEnumerate(out var tmpGroups, out var tmpDefined);
        if (resultCode != ResultCode.Success)
        {
          return resultCode;
        }

        // Bound to the dedicated _facialLandmarkCaller.
        FacialLandmarks3dCallbackObject callbackObject = new FacialLandmarks3dCallbackObject(callback, tmpGroups, tmpDefined, _sew._facialLandmarkCaller);

        var result = _sew.Invoke(() =>
        {
          var errorCode =
            PartnerInterop.tobii_facial_landmarks_3d_subscribe(
              _sew._context,
              callbackObject.Callback,
              userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _facialLandmarks3dCallbackObject = callbackObject;
        }
        return result;
      }

      public ResultCode FacialLandmark3dUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode =
            PartnerInterop.tobii_facial_landmarks_3d_unsubscribe(
              _sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Native code reports the definition through the inline delegate. If it calls the delegate
      /// more than once, the last call's arrays win; if it never calls it, both outputs stay empty
      /// arrays rather than null.
      /// </summary>
      private ResultCode FacialLandmarkGroupEnumerate(
        out tobii_facial_landmarks_3d_group_t[] facialLandmarksGroups,
        out tobii_state_bool_t[] definedLandmarks
        )
      {
        var tmpGroups = new tobii_facial_landmarks_3d_group_t[0];
        var tmpDefined = new tobii_state_bool_t[0];
        var resultCode = _sew.Invoke(() =>
        {
          var errorCode =
            PartnerInterop.tobii_facial_landmarks_groups_enumerate(_sew._context,
              delegate(ref tobii_facial_landmarks_definition_t groups, IntPtr data)
              {
                tmpGroups = groups.groups;
                tmpDefined = groups.defined_landmarks;
              }, IntPtr.Zero);
          return errorCode.ToResultCode();
        });
        facialLandmarksGroups = tmpGroups;
        definedLandmarks = tmpDefined;
        return resultCode;
      }
    }

    /// <summary>
    /// Like the partner wrapper, it routes everything through the outer Invoke and only adds
    /// storage for the callback objects it creates.
    /// </summary>
    public class StreamEngineInternalWrapper : IStreamEngineInternalWrapper
    {
      private StreamEngineWrapper _sew;
      private FaceIdStateCallbackObject _faceIdStateCallbackObject;
      private MultiFaceCallbackObject _multiFaceCallbackObject;
      private AmbientLightLevelCallbackObject _ambientLightLevelCallbackObject;
      private RemoteCamerasChangedCallbackObject _remoteCamerasChangedCallbackObject;
      /// <summary>
      /// Keyed by custom stream id, so subscribing the same id again replaces the stored object.
      /// </summary>
      private Dictionary<UInt32, CustomStreamCallbackObject> _customStreamCallbackObjects = new Dictionary<uint, CustomStreamCallbackObject>();

      public StreamEngineInternalWrapper(StreamEngineWrapper streamEngineWrapper)
      {
        _sew = streamEngineWrapper;
      }


      public ResultCode FaceIdStateSubscribe(Action<FaceIdStateData> callback, IntPtr userData = new IntPtr())
      {
        FaceIdStateCallbackObject faceIdStateCallbackObject = new FaceIdStateCallbackObject(callback, _sew._miscCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_face_id_state_subscribe(_sew._context, faceIdStateCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _faceIdStateCallbackObject = faceIdStateCallbackObject;
        }
        return result;
      }

      public ResultCode FaceIdStateUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_face_id_state_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// enrollResult starts as the default struct and is converted regardless of the result code.
      /// </summary>
      public ResultCode FaceIdEnroll(FaceIdParameters parameters, out FaceIdEnrollResult result)
      {
        var face_id_parameters = parameters.to_tobii_face_id_parameters_t();
        var enrollResult = default(tobii_face_id_enroll_result_t);
        ResultCode resultCode = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_face_id_enroll(_sew._context, ref face_id_parameters,
            out enrollResult);
          return errorCode.ToResultCode();
        });
        result = enrollResult.ToFaceIdEnrollResult();
        return resultCode;
      }

      /// <summary>
      /// Parameters are converted before Invoke and passed by ref to the native clear call.
      /// </summary>
      public ResultCode FaceIdClear(FaceIdParameters parameters)
      {
        var face_id_parameters = parameters.to_tobii_face_id_parameters_t();
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_face_id_enroll_clear(_sew._context, ref face_id_parameters);
          return errorCode.ToResultCode();
        });
      }

      public ResultCode SetFaceIdParameters(FaceIdParameters parameters)
      {
        var face_id_parameters = parameters.to_tobii_face_id_parameters_t();
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_set_face_id_parameters(_sew._context, ref face_id_parameters);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// stateResult is converted even when the native call did not run.
      /// </summary>
      public ResultCode GetFaceIdState(out FaceIdStateData state)
      {
        var stateResult = new tobii_face_id_state_t();
        var resultCode = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_get_face_id_state(_sew._context, out stateResult);
          return errorCode.ToResultCode();
        });
        state = stateResult.ToFaceIdStateData();
        return resultCode;
      }

      /// <summary>
      /// Multi-face is the only stream bound to _multiFaceCaller.
      /// </summary>
      public ResultCode MultiFaceSubscribe(Action<MultiFaceData> callback, IntPtr userData = new IntPtr())
      {
        MultiFaceCallbackObject multiFaceCallbackObject = new MultiFaceCallbackObject(callback, _sew._multiFaceCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_multiple_faces_subscribe(_sew._context, multiFaceCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _multiFaceCallbackObject = multiFaceCallbackObject;
        }
        return result;
      }

      public ResultCode MultiFaceUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_multiple_faces_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Bound to _miscCaller like most secondary streams.
      /// </summary>
      public ResultCode AmbientLightLevelSubscribe(Action<AmbientLightLevelData> callback, IntPtr userData = new IntPtr())
      {
        AmbientLightLevelCallbackObject ambientLightLevelCallbackObject = new AmbientLightLevelCallbackObject(callback, _sew._miscCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_ambient_light_level_subscribe(_sew._context, ambientLightLevelCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _ambientLightLevelCallbackObject = ambientLightLevelCallbackObject;
        }
        return result;
      }

      public ResultCode AmbientLightLevelUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_ambient_light_level_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Unlike the other subscriptions, this takes no userData and always passes IntPtr.Zero. The
      /// callback object carries the stream id itself.
      /// </summary>
      public ResultCode CustomStreamSubscribe(uint customStreamId, Action<byte[]> callback)
      {
        var customStreamCallbackObject = new CustomStreamCallbackObject(customStreamId, callback, _sew._miscCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_custom_stream_subscribe(_sew._context, customStreamId, customStreamCallbackObject.Callback, IntPtr.Zero);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _customStreamCallbackObjects[customStreamId] = customStreamCallbackObject;
        }
        return result;
      }

      public ResultCode CustomStreamUnsubscribe(uint customStreamId)
      {
        return _sew.Invoke(() =>
        {

          var errorCode = InternalInterop.tobii_custom_stream_unsubscribe(_sew._context, customStreamId);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// Builds a Camera for each camera native code reports through the delegate, marking it
      /// selected when is_selected is TOBII_STATE_BOOL_TRUE. remoteCameras is null on any failure,
      /// even if some cameras were already collected, and is the full list only on success.
      /// </summary>
      public ResultCode EnumerateRemoteCameras(out IEnumerable<ICamera> remoteCameras)
      {
        var remoteCamerasList = new List<ICamera>();
        var resultCode = _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_remote_camera_enumerate(_sew._context,
            delegate(ref tobii_remote_camera_t camera, IntPtr userData)
            {
              remoteCamerasList.Add(new Camera.Camera(camera.timestamp, camera.friendly_name,
                camera.device_path, camera.is_selected == tobii_state_bool_t.TOBII_STATE_BOOL_TRUE));
            }, IntPtr.Zero);
          return errorCode.ToResultCode();
        });
        remoteCameras = null;
        if (resultCode != ResultCode.Success)
        {
          return resultCode;
        }
        remoteCameras = remoteCamerasList;
        return resultCode;
      }

      /// <summary>
      /// The camera is chosen by the device path string that EnumerateRemoteCameras reports for
      /// each camera.
      /// </summary>
      public ResultCode SelectRemoteCamera(string devicePath)
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_remote_camera_set(_sew._context, devicePath);
          return errorCode.ToResultCode();
        });
      }

      /// <summary>
      /// The callback takes no arguments; a handler that needs the new camera list must call
      /// EnumerateRemoteCameras itself.
      /// </summary>
      public ResultCode RemoteCamerasChangedSubscribe(Action callback, IntPtr userData = new IntPtr())
      {
        RemoteCamerasChangedCallbackObject remoteCamerasChangedCallbackObject =
          new RemoteCamerasChangedCallbackObject(callback, _sew._miscCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode =
            InternalInterop.tobii_remote_camera_listener_subscribe(_sew._context,
              remoteCamerasChangedCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _remoteCamerasChangedCallbackObject = remoteCamerasChangedCallbackObject;
        }
        return result;
      }

      public ResultCode RemoteCamerasChangedUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalInterop.tobii_remote_camera_listener_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }
    }

    /// <summary>
    /// Holds only the head-rotation callback object and delegates every call to the outer Invoke.
    /// </summary>
    public class StreamEngineExperimentalWrapper : IStreamEngineExperimentalWrapper
    {
      private StreamEngineWrapper _sew;
      private LowFreqHeadRotationCallbackObject _lowFreqHeadRotationCallbackObject;

      public StreamEngineExperimentalWrapper(StreamEngineWrapper streamEngineWrapper)
      {
        _sew = streamEngineWrapper;
      }
      /// <summary>
      /// Bound to _headPoseCaller, shared with the head pose and low-frequency head position
      /// streams, and stored only on Success.
      /// </summary>
      public ResultCode LowFreqHeadRotationSubscribe(Action<LowFreqHeadRotationData> callback, IntPtr userData = new IntPtr())
      {
        LowFreqHeadRotationCallbackObject lowFreqHeadRotationCallbackObject = new LowFreqHeadRotationCallbackObject(callback, _sew._headPoseCaller);
        var result = _sew.Invoke(() =>
        {
          var errorCode = InternalExperimentalInterop.tobii_low_frequency_head_rotation_subscribe(_sew._context, lowFreqHeadRotationCallbackObject.Callback, userData);
          return errorCode.ToResultCode();
        });
        if (result == ResultCode.Success)
        {
          _lowFreqHeadRotationCallbackObject = lowFreqHeadRotationCallbackObject;
        }
        return result;
      }

      public ResultCode LowFreqHeadRotationUnsubscribe()
      {
        return _sew.Invoke(() =>
        {
          var errorCode = InternalExperimentalInterop.tobii_low_frequency_head_rotation_unsubscribe(_sew._context);
          return errorCode.ToResultCode();
        });
      }
    }
  }
}
