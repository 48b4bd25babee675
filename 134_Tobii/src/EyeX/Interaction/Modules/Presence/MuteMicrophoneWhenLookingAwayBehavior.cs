/*
 * Mutes the default capture device after the user has looked away for a set time, unmutes it after
 * they have been back for the same time, and plays a short sound on each change. OnRun calls
 * InitMicrophone, which binds to the current default console capture device, reads its mute state
 * and subscribes to presence; a default-device change repeats this while running. Presence reports
 * go to two invokers, one that unmutes and one that mutes, and triggering one resets the other.
 * _curMuteState mirrors the device, and _stateChangedByUser can block automatic changes after
 * device state notifications. OnHalt requests an unmute, unsubscribes and resets both invokers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.CoreAudioApi;
using Tobii.EyeX.Interaction.Core.CoreAudioApi.Enums;
using Tobii.EyeX.Interaction.Core.CoreAudioApi.Interfaces;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration;

// ReSharper disable UseObjectOrCollectionInitializer

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class MuteMicrophoneWhenLookingAwayBehavior : RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly IThrottledInvoker _throttledInvokerOnPresent;
        private readonly IThrottledInvoker _throttledInvokerOnLost;
        private readonly IPresenceManager _presenceManager;
        /// <summary>
        /// Last known mute state of the device. MuteMicrophone acts only when the requested state
        /// differs from it.
        /// </summary>
        private bool _curMuteState;
        private MMDeviceEnumerator _deviceEnumerator;
        private MMNotificationClient _client;
        private MMDevice _defaultDevice;
        private bool _stateChangedByUser;

        public MuteMicrophoneWhenLookingAwayBehavior(IUserSettings userSettings, IThrottledInvoker throttledInvokerOnPresent,
            IThrottledInvoker throttledInvokerOnLost, IPresenceManager presenceManager)
        {
            _userSettings = userSettings;
            _throttledInvokerOnPresent = throttledInvokerOnPresent;
            _throttledInvokerOnLost = throttledInvokerOnLost;
            _presenceManager = presenceManager;
            _curMuteState = false;
            _deviceEnumerator = new MMDeviceEnumerator();
            _client = new MMNotificationClient();

            // Default-device notifications are registered for the lifetime of the object, not
            // between Run and Halt, so a device change re-runs InitMicrophone only while running.
            _deviceEnumerator.RegisterEndpointNotificationCallback(_client);
            _client.OnDefaultMicrophoneChanged += OnDefaultMicrophoneChanged;
            _stateChangedByUser = false;
        }

        protected override void OnRun()
        {
            InitMicrophone();
        }

        protected override void OnHalt()
        {
            // The unmute takes effect only if _curMuteState says muted, _stateChangedByUser is
            // clear and a device is bound.
            MuteMicrophone(false);
            if (_defaultDevice != null)
            {
                _defaultDevice.OnStateChangedNotification -= OnStateChangedNotification;
                _defaultDevice = null;
            }
            _presenceManager.IsPresentChanged -= OnIsPresentChanged;
            _throttledInvokerOnPresent.Reset();
            _throttledInvokerOnLost.Reset();
        }

        private void InitMicrophone()
        {
            try
            {
                // Pending mute or unmute calls are reset, so none of them lands on the newly
                // chosen device.
                _throttledInvokerOnPresent.Reset();
                _throttledInvokerOnLost.Reset();
                if (_defaultDevice != null)
                {
                    _defaultDevice.OnStateChangedNotification -= OnStateChangedNotification;
                }
                // Gets the default capture endpoint for the console role. The old device's handler
                // was removed just above, so only the bound device reports state changes.
                _defaultDevice = _deviceEnumerator.GetDefaultAudioDevice(DataFlow.Capture, Role.Console);
                _stateChangedByUser = false;
                if (_defaultDevice != null)
                {
                    _defaultDevice.OnStateChangedNotification += OnStateChangedNotification;
                    _curMuteState = _defaultDevice.GetMute();
                }
                // Removing before adding keeps a single presence subscription across repeated
                // InitMicrophone calls.
                _presenceManager.IsPresentChanged -= OnIsPresentChanged;
                _presenceManager.IsPresentChanged += OnIsPresentChanged;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // On a COM failure presence is unsubscribed, so no automatic muting happens until
                // a default-device change while running calls InitMicrophone again.
                _presenceManager.IsPresentChanged -= OnIsPresentChanged;
                this.LogWarning("Unable to get microphone with " + ex);
            }
        }

        private void OnDefaultMicrophoneChanged()
        {
            if (IsRunning)
            {
                InitMicrophone();
            }
        }

        private void OnStateChangedNotification(bool mute)
        {
            // Each notification flips the flag. MuteMicrophone sets it to true before changing the
            // device, so one notification that follows flips it back to false. A notification with
            // no such call before it sets the flag to true, which blocks automatic muting until
            // the next notification or InitMicrophone.
            _stateChangedByUser = !_stateChangedByUser;
            _curMuteState = mute;
        }

        private void OnIsPresentChanged(object sender, UserPresentEventArgs e)
        {
            if (e.IsPresent == null)
            {
                _throttledInvokerOnLost.Reset();
                _throttledInvokerOnPresent.Reset();
                return;
            }
            if (e.IsPresent.Value)
            {
                // Both directions use TriggerMethod.Sliding with the same
                // MuteMicrophoneLookingAwayTimeMs delay. Because each trigger resets the other
                // invoker, only the latest direction can fire.
                _throttledInvokerOnPresent.Trigger(() => { MuteMicrophone(false); }, TriggerMethod.Sliding, (int)_userSettings.Presence.MuteMicrophoneLookingAwayTimeMs);
                _throttledInvokerOnLost.Reset();
            }
            else
            {
                _throttledInvokerOnPresent.Reset();
                _throttledInvokerOnLost.Trigger(() => { MuteMicrophone(true); }, TriggerMethod.Sliding, (int)_userSettings.Presence.MuteMicrophoneLookingAwayTimeMs);
            }
        }

        /// <summary>
        /// state is a boxed bool from the presence lambdas or OnHalt, and Convert.ToBoolean turns
        /// it back into a bool.
        /// </summary>
        private void MuteMicrophone(object state)
        {
            var doMute = Convert.ToBoolean(state);
            if (doMute != _curMuteState && !_stateChangedByUser && _defaultDevice != null)
            {
                this.LogDebug(string.Format("User presence has changed. {0} microphone(s).", doMute ? "Muting" : "Unmuting"));

                _stateChangedByUser = true;
                _defaultDevice.MuteDevice(doMute);
                _curMuteState = doMute;

                // The sound files are looked up beside this assembly's file:
                // WindowsHardwareRemove.wav for mute and WindowsHardwareInsert.wav for unmute.
                var filename = Assembly.GetAssembly(typeof(MuteMicrophoneWhenLookingAwayBehavior)).Location;
                var directoryName = Path.GetDirectoryName(filename);

                var soundFileName = doMute
                    ? Path.Combine(directoryName, "WindowsHardwareRemove.wav")
                    : Path.Combine(directoryName, "WindowsHardwareInsert.wav");

                // Played on a pool thread so the caller does not wait for PlaySoundFile's loop,
                // which runs until the buffer is played.
                Task.Run(() => PlaySoundFile(soundFileName));
            }
        }

        private void PlaySoundFile(string fileName)
        {
            // Each call creates its own XAudio2 engine and mastering voice, and the finally block
            // disposes whichever of them were created.
            XAudio2 xaudio2 = null;
            MasteringVoice masteringVoice = null;
            try
            {
                xaudio2 = new XAudio2();
                masteringVoice = new MasteringVoice(xaudio2);

                using (var fileStream = System.IO.File.OpenRead(fileName))
                {
                    var ss = new SoundStream(fileStream);
                    var waveFormat = ss.Format;

                    // The whole file is submitted as one buffer flagged EndOfStream and sized from
                    // the SoundStream length.
                    var buffer = new AudioBuffer
                    {
                        Stream = ss.ToDataStream(),
                        AudioBytes = (int)ss.Length,
                        Flags = BufferFlags.EndOfStream
                    };
                    ss.Close();

                    var sourceVoice = new SourceVoice(xaudio2, waveFormat, true);
                    sourceVoice.SubmitSourceBuffer(buffer, ss.DecodedPacketsInfo);

                    sourceVoice.Start();
                    // very ugly waiting for audio to finish playing
                    do { } while (sourceVoice.State.BuffersQueued > 0);

                    sourceVoice.DestroyVoice();

                    // Release all resources
                    sourceVoice.Dispose();
                    buffer.Stream.Dispose();
                }
            }
            catch (FileNotFoundException exception)
            {
                // A missing WAV file is only logged by name; the mute change has already happened
                // and stands.
                this.LogError(exception.FileName + " is missing.");
            }
            catch (DllNotFoundException exception)
            {
                // A missing DirectX DLL only costs the sound, which is logged as a warning.
                this.LogWarning(string.Format("Playing sound feature is not supported by the current version of DirectX. Exception: {0}", exception.Message));
            }
            catch (Exception exception)
            {
                this.LogError("MuteMicrophoneWhenLookingAwayBehavior. Something went wrong with PlayVoice command", exception);
            }
            finally
            {
                if (masteringVoice != null)
                {
                    masteringVoice.Dispose();
                }
                if (xaudio2 != null)
                {
                    xaudio2.Dispose();
                }
            }
        }
    }
}
