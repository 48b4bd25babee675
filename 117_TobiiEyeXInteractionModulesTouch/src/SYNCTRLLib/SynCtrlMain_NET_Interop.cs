/*
 * Interop declarations for the SYNCTRLLib COM library: integer identifiers for API-level and
 * device-level properties, codes for connection and device types, and a parameterless delegate for
 * the device control's packet event. Each type carries TypeIdentifier with the type library's GUID
 * and the COM type's full name, which lets the runtime treat it as equivalent to the same type
 * from that library without loading an interop assembly. The values travel to the native library
 * as plain integers, so every explicit value has to stay exactly as written; several names also
 * share one value.
 */
using System.Runtime.InteropServices;

namespace SYNCTRLLib
{
    /// <summary>
    /// API property identifiers lie between SP_First at 0x10000000 and SP_APILast at 0x10000100;
    /// the named identifiers in between are 0x10000001 to 0x10000006.
    /// </summary>
    [TypeIdentifier("82d70786-7968-46ea-836d-203aebca4481", "SYNCTRLLib.SynAPIProperty")]
    public enum SynAPIProperty
    {
        SP_First = 0x10000000,
        SP_Version = 0x10000001,
        /// <summary>
        /// Same value as SP_Version, so the two are aliases: either name compares equal to the
        /// other, a switch cannot list both as separate case labels, and ToString on 0x10000001 may
        /// return either name.
        /// </summary>
        SP_SynComDllVersion = 0x10000001,
        SP_MaxDevices = 0x10000002,
        SP_DevicesPresent = 0x10000003,
        SP_DriverVersion = 0x10000004,
        SP_RequiredDriverVersion = 0x10000005,
        SP_ForeignDevicesPresent = 0x10000006,
        /// <summary>
        /// Equal to SynDeviceProperty.SP_DeviceFirst, so the API range ends exactly where the
        /// device range begins; a check that includes both end points would count 0x10000100 in
        /// both ranges.
        /// </summary>
        SP_APILast = 0x10000100
    }

    /// <summary>
    /// Takes no arguments and returns nothing, so a subscriber learns only that a packet event
    /// fired; no packet content arrives through the call itself.
    /// </summary>
    [TypeIdentifier("82d70786-7968-46ea-836d-203aebca4481", "SYNCTRLLib._ISynDeviceCtrlEvents_OnPacketEventHandler")]
    public delegate void _ISynDeviceCtrlEvents_OnPacketEventHandler();

    [TypeIdentifier("82d70786-7968-46ea-836d-203aebca4481", "SYNCTRLLib.SynConnectionType")]
    public enum SynConnectionType
    {
        /// <summary>
        /// Members without initializers count up from SE_ConnectionAny, which is 0: COM is 1, PS2
        /// is 2, USB is 3, SMB is 4, I2C is 5 and RMIHID is 6.
        /// </summary>
        SE_ConnectionAny,
        SE_ConnectionCOM,
        SE_ConnectionPS2,
        SE_ConnectionUSB,
        SE_ConnectionSMB,
        SE_ConnectionI2C,
        SE_ConnectionRMIHID,
        /// <summary>
        /// Explicitly 0, the same as SE_ConnectionAny, so a connection type of 0 cannot tell "any"
        /// from "unknown", and default(SynConnectionType) is that shared value.
        /// </summary>
        SE_ConnectionUnknown = 0
    }

    /// <summary>
    /// Device property identifiers lie between SP_DeviceFirst at 0x10000100 and SP_DeviceLast at
    /// 0x10000300. The named values are not contiguous, and an integer cast into one of the gaps
    /// has no name, so ToString prints it as a bare number.
    /// </summary>
    [TypeIdentifier("82d70786-7968-46ea-836d-203aebca4481", "SYNCTRLLib.SynDeviceProperty")]
    public enum SynDeviceProperty
    {
        SP_DeviceFirst = 0x10000100,
        SP_Handle = 0x10000101,
        SP_DeviceType = 0x10000102,
        SP_ConnectionType = 0x10000103,
        SP_FWVersion = 0x10000104,
        SP_Geometry = 0x10000105,
        SP_SensorType = 0x10000106,
        SP_ProductType = 0x10000107,
        /// <summary>
        /// 0x10000108 has no member; numbering resumes here at 0x10000109.
        /// </summary>
        SP_ASICType = 0x10000109,
        /// <summary>
        /// 0x1000010A to 0x1000010C are skipped before this entry.
        /// </summary>
        SP_ReportRate = 0x1000010D,
        SP_Gestures = 0x1000010E,
        SP_SecondaryGestures = 0x1000010F,
        SP_EdgeMotionOptions = 0x10000110,
        SP_EdgeMotionSpeed = 0x10000111,
        SP_MotionRotationAngle = 0x10000112,
        SP_XDPI = 0x10000113,
        SP_YDPI = 0x10000114,
        SP_XLoSensor = 0x10000115,
        SP_YLoSensor = 0x10000116,
        SP_XHiSensor = 0x10000117,
        SP_YHiSensor = 0x10000118,
        SP_XLoRim = 0x10000119,
        SP_YLoRim = 0x1000011A,
        SP_XHiRim = 0x1000011B,
        SP_YHiRim = 0x1000011C,
        SP_XLoBorder = 0x1000011D,
        SP_YLoBorder = 0x1000011E,
        SP_XHiBorder = 0x1000011F,
        SP_YHiBorder = 0x10000120,
        SP_YLoBorderVScroll = 0x10000121,
        SP_YHiBorderVScroll = 0x10000122,
        SP_XLoWideBorder = 0x10000123,
        SP_YLoWideBorder = 0x10000124,
        SP_XHiWideBorder = 0x10000125,
        SP_YHiWideBorder = 0x10000126,
        SP_ZMaximum = 0x10000127,
        SP_ZTouchThreshold = 0x10000128,
        SP_TopLeftCornerWidth = 0x10000129,
        SP_TopLeftCornerHeight = 0x1000012A,
        SP_TopRightCornerWidth = 0x1000012B,
        SP_TopRightCornerHeight = 0x1000012C,
        SP_BottomRightCornerWidth = 0x1000012D,
        SP_BottomRightCornerHeight = 0x1000012E,
        SP_BottomLeftCornerWidth = 0x1000012F,
        SP_BottomLeftCornerHeight = 0x10000130,
        SP_TopLeftCornerAction = 0x10000131,
        SP_TopRightCornerAction = 0x10000132,
        SP_BottomRightCornerAction = 0x10000133,
        SP_BottomLeftCornerAction = 0x10000134,
        SP_LeftButtonAction = 0x10000135,
        SP_RightButtonAction = 0x10000136,
        SP_HasBothButtonFeature = 0x10000137,
        SP_MiddleButtonAction = 0x10000138,
        SP_UpButtonAction = 0x10000139,
        SP_DownButtonAction = 0x1000013A,
        SP_Ex1ButtonAction = 0x1000013B,
        SP_Ex2ButtonAction = 0x1000013C,
        SP_Ex3ButtonAction = 0x1000013D,
        SP_Ex4ButtonAction = 0x1000013E,
        SP_Ex5ButtonAction = 0x1000013F,
        SP_Ex6ButtonAction = 0x10000140,
        SP_Ex7ButtonAction = 0x10000141,
        SP_Ex8ButtonAction = 0x10000142,
        SP_ExtendedButtons = 0x10000143,
        SP_HasMiddleButton = 0x10000144,
        SP_HasUpDownButtons = 0x10000145,
        SP_IsMultiFingerCapable = 0x10000146,
        SP_IsPenCapable = 0x10000147,
        SP_IsVScroll = 0x10000148,
        SP_IsHScroll = 0x10000149,
        SP_IsWEMode = 0x1000014A,
        SP_IsLowReportRate = 0x1000014B,
        SP_IsHighReportRate = 0x1000014C,
        SP_IsTapEnabled = 0x1000014D,
        SP_IsDragEnabled = 0x1000014E,
        SP_IsDragLockEnabled = 0x1000014F,
        SP_IsCornerTapEnabled = 0x10000150,
        SP_IsEdgeMotionEnabled = 0x10000151,
        SP_IsEdgeMotionDragEnabled = 0x10000152,
        SP_IsEdgeMotionMoveEnabled = 0x10000153,
        SP_IsReleaseToSelectEnabled = 0x10000154,
        SP_IsMiddleTapToHelpEnabled = 0x10000155,
        SP_IsMiddleButtonBlockEnabled = 0x10000156,
        SP_IsPressureDragEnabled = 0x10000157,
        SP_Is3ButtonEnabled = 0x10000158,
        SP_IsPressureEdgeMotionEnabled = 0x10000159,
        SP_IsMiddleButtonLock = 0x1000015A,
        SP_Button4Action = 0x1000015B,
        SP_Button5Action = 0x1000015C,
        /// <summary>
        /// 0x1000015D to 0x1000016B have no members; from here the named identifiers go up by one
        /// at a time to SP_ACMType at 0x100001E0.
        /// </summary>
        SP_DisablePDIfExtPresent = 0x1000016C,
        SP_VerticalScrollingFlags = 0x1000016D,
        SP_HorizontalScrollingFlags = 0x1000016E,
        SP_DisplayFlags = 0x1000016F,
        SP_ModelId = 0x10000170,
        SP_DisableState = 0x10000171,
        SP_NumLEDs = 0x10000172,
        SP_Pid = 0x10000173,
        SP_IsBtnSensitivity = 0x10000174,
        SP_BtnSensitivity = 0x10000175,
        SP_IlluminationState = 0x10000176,
        SP_HasMultiFingerReport = 0x10000177,
        SP_IsMultiFingerReportEnabled = 0x10000178,
        SP_IsClearPad = 0x10000179,
        SP_HasMultiFingerPacketsGrouped = 0x1000017A,
        SP_PinchFlags = 0x1000017B,
        SP_Slider0Flags = 0x1000017C,
        SP_Slider1Flags = 0x1000017D,
        SP_VerticalScrollRegionWidth = 0x1000017E,
        SP_VerticalScrollSpeed = 0x1000017F,
        SP_HorizontalScrollRegionHeight = 0x10000180,
        SP_HorizontalScrollSpeed = 0x10000181,
        SP_GlobalScrollingModes = 0x10000182,
        SP_PalmThreshold = 0x10000183,
        SP_2FVerticalScrollingFlags = 0x10000184,
        SP_2FHorizontalScrollingFlags = 0x10000185,
        SP_SuppressTapping = 0x10000186,
        SP_2FingerVerticalScrollSpeed = 0x10000187,
        SP_2FingerHorizontalScrollSpeed = 0x10000188,
        SP_HasCoverGesture = 0x10000189,
        SP_IsFingerStateReportEnabled = 0x1000018A,
        SP_IsEdgeTapFilteringEnabled = 0x1000018B,
        SP_IsOriginationZoneEnabled = 0x1000018C,
        SP_IsButtonTapFilteringEnabled = 0x1000018D,
        SP_EdgeTapZoneTopLeft = 0x1000018E,
        SP_EdgeTapZoneWidthHeight = 0x1000018F,
        SP_ButtonTapZoneTopLeft = 0x10000190,
        SP_ButtonTapZoneWidthHeight = 0x10000191,
        SP_OriginationZoneTopLeft = 0x10000192,
        SP_OriginationZoneWidthHeight = 0x10000193,
        SP_IlluminationEnabledState = 0x10000194,
        SP_IlluminationBrightnessState = 0x10000195,
        SP_2FingerTapAction = 0x10000196,
        SP_3FingerStrokeUp = 0x10000197,
        SP_3FingerStrokeDown = 0x10000198,
        SP_TwoFingerDoubleTapState = 0x10000199,
        SP_HasTwoFingerDoubleTap = 0x1000019A,
        SP_ChiralScrolling = 0x1000019B,
        SP_1FingerPressButtonAction = 0x1000019C,
        SP_2FingerPressButtonAction = 0x1000019D,
        SP_3FingerPressButtonAction = 0x1000019E,
        SP_WorkspaceSwitch = 0x1000019F,
        SP_EnableActiveStick = 0x100001A0,
        SP_ActiveStickTimeOut = 0x100001A1,
        SP_IsTheaterPad = 0x100001A2,
        SP_DeviceMode = 0x100001A3,
        SP_TouchPadLightingEnabled = 0x100001A4,
        SP_ProfileDirtyFlag = 0x100001A5,
        SP_BoardNumber = 0x100001A6,
        SP_SaveDeviceDisableState = 0x100001A7,
        SP_NumMaxReportedFingers = 0x100001A8,
        SP_SSLeftButtonZoneFlags = 0x100001A9,
        SP_SSLeftButtonZoneL = 0x100001AA,
        SP_SSLeftButtonZoneR = 0x100001AB,
        SP_SSLeftButtonZoneT = 0x100001AC,
        SP_SSLeftButtonZoneB = 0x100001AD,
        SP_SSRightButtonZoneFlags = 0x100001AE,
        SP_SSRightButtonZoneL = 0x100001AF,
        SP_SSRightButtonZoneR = 0x100001B0,
        SP_SSRightButtonZoneT = 0x100001B1,
        SP_SSRightButtonZoneB = 0x100001B2,
        SP_SSMiddleButtonZoneFlags = 0x100001B3,
        SP_SSMiddleButtonZoneL = 0x100001B4,
        SP_SSMiddleButtonZoneR = 0x100001B5,
        SP_SSMiddleButtonZoneT = 0x100001B6,
        SP_SSMiddleButtonZoneB = 0x100001B7,
        SP_MultiFingerGestures = 0x100001B8,
        SP_IsGroupReportEnabled = 0x100001B9,
        SP_HasPacketGroupProcessing = 0x100001BA,
        SP_TouchPadSubType = 0x100001BB,
        SP_IsLEDZoneDoubleTapEnableDisableTPEnabled = 0x100001BC,
        SP_NumForceSensors = 0x100001BD,
        SP_AcquireUnacquireGestures = 0x100001BE,
        SP_DeviceStatus = 0x100001BF,
        SP_AcquireUnacquireExGestures = 0x100001C0,
        SP_ProductVersionNumber = 0x100001C1,
        SP_SleepMode = 0x100001C2,
        SP_HasACM2 = 0x100001C3,
        SP_ForcePadStatus = 0x100001C4,
        SP_DevicePseudoSuspendState = 0x100001C5,
        SP_DisableNavigationInButtonZone = 0x100001C6,
        SP_EnableNavigationInButtonZone = 0x100001C7,
        SP_KBPositionKeyCount = 0x100001C8,
        SP_KBPositionKeyByIndex = 0x100001C9,
        SP_KBPositionKeyDelta = 0x100001CA,
        SP_SSMiddleButtonZoneAction = 0x100001CB,
        SP_EnableSlaveRightBtnOnTPState = 0x100001CC,
        SP_EnableRightBtnOnTPState = 0x100001CD,
        SP_SSMiddleButtonZoneShape = 0x100001CE,
        SP_SSMiddleBtnPolygonSpec = 0x100001CF,
        SP_Is2BCPWith3StickButton = 0x100001D0,
        SP_IsNonStdLocClickPad = 0x100001D1,
        SP_IsUserAdmin = 0x100001D2,
        SP_ForcePadVolume = 0x100001D3,
        SP_ForceClickThreshold = 0x100001D4,
        SP_KBPositionKeyResolution = 0x100001D5,
        SP_FirmwareBuildNumber = 0x100001D6,
        SP_PalmDetectConfig = 0x100001D7,
        SP_ProfileChangedAndReload = 0x100001D8,
        SP_CapturedStatus = 0x100001D9,
        SP_PressZoneConfig = 0x100001DA,
        SP_PressZoneRegion = 0x100001DB,
        SP_4FingerPressButtonAction = 0x100001DC,
        SP_MomentumMotion = 0x100001DD,
        SP_Is3ButtonTouchpad = 0x100001DE,
        SP_HIDMiniPTPConfig = 0x100001DF,
        SP_ACMType = 0x100001E0,
        /// <summary>
        /// Well above the highest named identifier, SP_ACMType at 0x100001E0, so the range up to
        /// this bound holds many values with no name.
        /// </summary>
        SP_DeviceLast = 0x10000300
    }

    [TypeIdentifier("82d70786-7968-46ea-836d-203aebca4481", "SYNCTRLLib.SynDeviceType")]
    public enum SynDeviceType
    {
        /// <summary>
        /// SE_DeviceAny is 0 and SE_DeviceUnknown is also 0, so a device type of 0, which is also
        /// default(SynDeviceType), reads as both.
        /// </summary>
        SE_DeviceAny = 0,
        SE_DeviceMouse = 1,
        SE_DeviceTouchPad = 2,
        /// <summary>
        /// Shares 2 with SE_DeviceTouchPad, so comparisons and switches cannot tell the two apart,
        /// and ToString on 2 may return either name.
        /// </summary>
        SE_DeviceTouchScreen = 2,
        SE_DeviceWheelMouse = 3,
        SE_DeviceIBMCompatibleStick = 4,
        SE_DeviceStyk = 5,
        SE_DeviceFiveButtonWheelMouse = 6,
        SE_DevicecPad = 7,
        /// <summary>
        /// Shares 7 with SE_DevicecPad, with the same consequences as the TouchPad and TouchScreen
        /// pair.
        /// </summary>
        SE_DeviceTouchDisplay = 7,
        SE_DeviceControlBar = 8,
        SE_DeviceRGBControlBar = 9,
        SE_DeviceUnAuthenticatedTouchPad = 10,
        SE_DeviceNGIPS2Legacy = 11,
        SE_DeviceForcePad = 12,
        SE_DeviceLTS = 13,
        SE_DeviceThinTouch = 14,
        SE_DeviceKeyboard = 15,
        SE_DeviceTouchBar = 16,

        /// <summary>
        /// Explicitly 0, aliasing SE_DeviceAny rather than taking the next value after
        /// SE_DeviceTouchBar at 16.
        /// </summary>
        SE_DeviceUnknown = 0x00000000
    }

}
