/*
 * Links this renderer to a host process through command queues and data buffers created in Start.
 * Each Update polls the face buffer and at most one incoming command without waiting. It
 * acknowledges requests and raises AvatarUrlSet and AvatarCameraSettingSet for other components.
 * Outgoing acknowledgements, load results, setting replies and images use a 60 ms timeout. Images
 * go out only after a handshake and a successful avatar load.
 */
using System;
using System.Linq;
using System.Text;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Commands;
using Tobii.AvatarCommunication.FaceData;
using UnityEngine;

public class ExternalCommunicationHandler : MonoBehaviour
{
    public static ExternalCommunicationHandler Instance;

    /// <summary>
    /// Becomes null after a read failure or an all-zero frame. It keeps its old value when the
    /// buffer has nothing new.
    /// </summary>
    public FacialLandmarksData FaceData { get; private set; }
    public bool IsConnected { get; private set; } = false;
    /// <summary>
    /// Latched true by the first successful load result; a later failure does not clear it.
    /// </summary>
    public bool AvatarLoaded { get; private set; } = false;

    public event EventHandler<string> AvatarUrlSet;
    public event EventHandler<(string, bool)> AvatarCameraSettingSet;

    private ICommandQueue _outputQueue;
    private ICommandQueue _inputQueue;
    private IDataBuffer _faceLandmarksBuffer;
    private IDataBuffer _imageBuffer;

    /// <summary>
    /// A scratch array reused by every face-buffer read.
    /// </summary>
    private byte[] _facialLandmarksDataBytes = new byte[16384];

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        var factory = new CommunicationApiFactory();
        // Replies and results are written to the host queue; commands are read from the renderer
        // queue.
        _outputQueue = factory.CreateCommandQueue("host");
        _inputQueue = factory.CreateCommandQueue("renderer");
        _faceLandmarksBuffer = factory.CreateDataBuffer("face", FacialLandmarksData.SizeOf);
        _imageBuffer = factory.CreateDataBuffer("image", 1382400);
    }


    private void Update()
    {
        try
        {
            // With a zero timeout this returns immediately, and the block below runs only when a
            // frame was read.
            if (_faceLandmarksBuffer.Get(_facialLandmarksDataBytes, TimeSpan.Zero))
            {
                FacialLandmarksData facialLandmarksData = FacialLandmarksData.FromByteArray(_facialLandmarksDataBytes);
                // The frame is kept when any rotation or position value is not approximately zero.
                if (facialLandmarksData.rot.Union(facialLandmarksData.pos).Any(v => !Mathf.Approximately(v, 0.0f)))
                {
                    FaceData = facialLandmarksData;
                }
                else
                {
                    Debug.Log("Empty landmarks data. Ignoring to prevent head-banging");
                    FaceData = null;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Failed to read landmarks data: " + e);
            FaceData = null;
        }

        try
        {
            // Only one command is handled per frame.
            var cmd = _inputQueue.Dequeue(TimeSpan.Zero);
            if (cmd != null)
            {
                Debug.Log($"CMD: '{cmd.Index}'");
                switch (cmd.Index)
                {
                    case CommandIndex.ClientHello:
                        Debug.Log("Host handshake initiated.");
                        IsConnected = true;
                        SendAck();
                        break;
                    case CommandIndex.ClientStop:
                        Debug.Log("ClientStop received, shutting down.");
                        Application.Quit();
                        break;
                    case CommandIndex.SetCurrentAvatarURL:
                        var currentAvatarUrl = GetString(cmd.Argument);
                        Debug.Log($"Loading avatar: '{currentAvatarUrl}'");
                        SendAck();
                        AvatarUrlSet?.Invoke(this, currentAvatarUrl);
                        break;
                    case CommandIndex.SetAvatarCameraSetting:
                        // The argument has the form "name:value", and "1" means true; for example,
                        // "grid:1" raises ("grid", true). Undecodable bytes fall back to an empty
                        // name and value.
                        var avatarCameraSettingName = GetString(cmd.Argument)?.Split(':') ?? new string[] { string.Empty, string.Empty };
                        Debug.Log($"SetAvatarCameraSettings: {avatarCameraSettingName[0]} = {avatarCameraSettingName[1]}");
                        SendAck();
                        AvatarCameraSettingSet?.Invoke(this, (avatarCameraSettingName[0], avatarCameraSettingName[1] == "1"));
                        break;
                    case CommandIndex.GetAvatarCameraSetting:
                        var avatarCameraSettingQueried = GetString(cmd.Argument);
                        Debug.Log($"GetAvatarCameraSettings: {avatarCameraSettingQueried}");
                        var val = AvatarCameraSettings.GetSetting(avatarCameraSettingQueried);
                        // Replies with the queried name and "1" or "0".
                        _outputQueue.Enqueue(new Command(CommandIndex.GetAvatarCameraSetting, GetBytes($"{avatarCameraSettingQueried}:{(val ? "1": "0")}")), TimeSpan.FromMilliseconds(60));
                        break;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Failed to receive/process a command: " + e);
        }
    }

    public void SendLoadAvatarResult(bool success)
    {
        var resultCmdIndex = success? CommandIndex.SetCurrentAvatarLoaded : CommandIndex.SetCurrentAvatarFailed;
        Debug.Log($"Sending Avatar Load Result: {resultCmdIndex}");
        // Uses |= so a failed load never resets AvatarLoaded.
        AvatarLoaded |= success;
        _outputQueue.Enqueue(new Command(resultCmdIndex), TimeSpan.FromMilliseconds(60));
    }

    public void SendImage(byte[] imageDataBytes)
    {
        if (IsConnected && AvatarLoaded)
        {
            try
            {
                _imageBuffer?.Put(imageDataBytes, TimeSpan.FromMilliseconds(60));
            }
            catch (Exception e)
            {
                Debug.Log("Failed to write image buffer: " + e);
            }
        }
    }

    private void SendAck()
    {
        _outputQueue.Enqueue(new Command(CommandIndex.Acknowledge), TimeSpan.FromMilliseconds(60));
    }

    /// <summary>
    /// Logs and returns null when decoding throws.
    /// </summary>
    string GetString(byte[] bytes)
    {
        try
        {
            return Encoding.UTF8.GetString(bytes);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to get string from bytes: " + e.Message);
        }

        return null;
    }

    byte[] GetBytes(string str)
    {
        try
        {
            return Encoding.UTF8.GetBytes(str);
        }
        catch (Exception e)
        {
            Debug.Log("Failed to get bytes from string: " + e.Message);
        }

        return null;
    }
}
