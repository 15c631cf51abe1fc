/*
 * Wraps the BASS audio library and its FX add-on to play one in-memory audio file through a chain
 * of three channels: a decode stream over the pinned file bytes, a reverse channel built on it,
 * and a tempo channel built on that. Only the tempo channel is played, paused, seeked and given
 * attributes; direction is set on the reverse channel. Initialize writes the native DLLs from
 * embedded resources to a temp folder and loads them, LoadStream must come after it and first
 * frees any earlier chain, and Shutdown undoes both. BASS failures are logged rather than thrown,
 * except a failed position read.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Syvidor.Daltavia.Stubble;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;

namespace Syvidor.Daltavia.Stubble
{
    [ComVisible(false)]
    public class AudioManager
    {
        private const int DefaultDevice = -1;
        private const int DefaultFrequency = 44100;

        private readonly ILog _log;
        private readonly IntPtr _windowHandle;

        /// <summary>
        /// Decode-only source stream over the pinned bytes; 0 means none is loaded.
        /// </summary>
        private int _streamHandle;
        private int _bassFxReverseHandle;
        /// <summary>
        /// Top of the chain; a nonzero value is what makes IsStreamValid true.
        /// </summary>
        private int _bassFxTempoHandle;
        /// <summary>
        /// Sample rate read from the tempo channel just after it is created, used as the 100%
        /// baseline for PlaybackTempoInPercent; reset to 0 whenever a handle is freed.
        /// </summary>
        private float _originalSampleRate;
        /// <summary>
        /// Holds a position set while no tempo channel exists; CreateTempoStreamFrom applies it to
        /// the new channel when it is nonzero.
        /// </summary>
        private double _streamPositionCache;
        /// <summary>
        /// Keeps the file bytes at a fixed address for as long as BASS reads from them;
        /// UnloadStream releases it.
        /// </summary>
        private GCHandle _streamGcHandle;
        /// <summary>
        /// The sync delegates are kept in fields so they stay referenced while native BASS code
        /// holds the callbacks and are not collected by the garbage collector.
        /// </summary>
        private SYNCPROC _endOfStreamSyncProc;
        private SYNCPROC _startOfStreamSyncProc;

        private const string ResourceNamespace = "Syvidor.Daltavia.Stubble.Resources";

        public bool IsStreamValid
        {
            get { return _bassFxTempoHandle != 0; }
        }

        public double StreamPositionInSeconds
        {
            get
            {
                // With no tempo channel the cached value is returned, so reading never touches
                // BASS.
                if (!IsStreamValid)
                    return _streamPositionCache;

                return GetPositionInSeconds(_bassFxTempoHandle);
            }
            set
            {
                // With a channel the value goes to SetPositionInSeconds, which may only raise the
                // end-of-stream flag; otherwise it is only cached.
                if (IsStreamValid)
                {
                    SetPositionInSeconds(_bassFxTempoHandle, value);
                    return;
                }

                _streamPositionCache = value;
            }
        }

        public bool IsInitialized { get; private set; }

        public bool IsPlaying
        {
            // Paused, stopped and stalled channels all read as not playing.
            get { return IsInitialized && IsStreamValid && Bass.BASS_ChannelIsActive(_bassFxTempoHandle) == BASSActive.BASS_ACTIVE_PLAYING; }
            set
            {
                // Setting the current value does nothing and raises no event; otherwise the event
                // fires after Play or Pause even when they only logged an error.
                if (value == IsPlaying)
                    return;

                if (value)
                    Play();
                else
                    Pause();

                if (IsPlayingChanged != null)
                    IsPlayingChanged();
            }
        }

        public float PlaybackTempoInPercent
        {
            // Example: baseline 44100 and current rate 66150 give 150; setting 50 writes 22050.
            get { return SampleRate / _originalSampleRate * 100f; }
            set { SampleRate = (value / 100f) * _originalSampleRate; }
        }

        public float SampleRate
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_FREQ); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_FREQ, value); }
        }

        public float Volume
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_VOL); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_VOL, value); }
        }

        public float Pan
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_PAN); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_PAN, value); }
        }

        public float Tempo
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO, value); }
        }

        public float TempoSequence
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS, value); }
        }

        public float TempoSeekWindow
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEEKWINDOW_MS); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEEKWINDOW_MS, value); }
        }

        public float Pitch
        {
            get { return GetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_PITCH); }
            set { SetTempoChannelAttribute(BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, value); }
        }

        public bool IsReversePlayback
        {
            // The reverse channel's direction is -1 for backward and 1 for forward, so any
            // negative reading means reverse playback.
            get { return GetReverseChannelAttribute(BASSAttribute.BASS_ATTRIB_REVERSE_DIR) < 0f; }
            set { SetReverseChannelAttribute(BASSAttribute.BASS_ATTRIB_REVERSE_DIR, value ? -1f : 1f); }
        }

        public bool HasReachedEndOfStream { get; private set; }
        public double StreamLength { get; private set; }
        public bool CreateStreamInDecodeOnlyMode { get; set; }
        public int AudioStreamIndex { get; internal set; }
        public event Action IsPlayingChanged;

        private string NativeLibraryDir
        {
            // Folder where the native DLLs are written and from which both libraries are loaded.
            get { return Path.Combine(Path.GetTempPath(), "stubble.native"); }
        }

        /// <summary>
        /// Whether the next Play starts from the beginning: Stop and a fresh stream at position
        /// zero set it, while Pause and reaching the end clear it so playback resumes in place.
        /// </summary>
        private bool _restart = true;

        public AudioManager(ILog log, IntPtr windowHandle)
        {
            _log = log;
            _windowHandle = windowHandle;
        }

        public void Initialize()
        {
            // Repeat calls do nothing until Shutdown clears the flag.
            if (!IsInitialized)
            {
                PreventSplashScreen();

                // DumpResource creates its files by bare name, relative to the current directory,
                // so it has to run inside this scope.
                using (new CurrentDirectoryScope(NativeLibraryDir))
                {
                    DumpNativeDlls();
                    InitializeBass();
                    LoadBassFx();
                }
                // Set even if BASS init or the FX load only logged an error, since those failures
                // do not throw.
                IsInitialized = true;
            }
        }

        public void Shutdown()
        {
            if (IsInitialized)
            {
                // The stream chain is freed before the FX add-on is unloaded and BASS is freed.
                UnloadStream();
                UnloadBassFx();
                FreeBass();
                IsInitialized = false;
            }
        }

        public bool LoadStream(string filepath)
        {
            // The whole file is read into memory, because BASS later reads the bytes straight from
            // their pinned address.
            var streamData = DemoPlayer.Instance.GetStream(filepath).ReadAllBytesAndDispose();
            return LoadStream(streamData, filepath);
        }

        public bool LoadStream(byte[] streamData, string originalFilePath)
        {
            UnloadStream();

            // Each stage builds on the handle of the one before, so the chain stops at the first
            // failure; handles already created stay until the next UnloadStream frees them.
            if (CreateBassStreamFrom(streamData, originalFilePath) && CreateReverseStreamFrom(originalFilePath))
                return CreateTempoStreamFrom(originalFilePath);

            return false;
        }

        public void UnloadStream()
        {
            // Stop is only called with a tempo channel, since on handle 0 it would just log an
            // error.
            if (IsStreamValid)
                Stop();

            EnsureStreamsAreFree();
            if (_streamGcHandle.IsAllocated)
                _streamGcHandle.Free();

            HasReachedEndOfStream = false;
            // The handles are already freed here, so this write only resets the cached position to
            // 0.
            StreamPositionInSeconds = 0.0;
            StreamLength = 0.0;
        }

        public void Play()
        {
            // Reverse playback never restarts, so it always continues from the current position.
            var shouldRestart = _restart && !IsReversePlayback;
            if (!Bass.BASS_ChannelPlay(_bassFxTempoHandle, shouldRestart))
                Error("Could not play BASS channel: {0}", Bass.BASS_ErrorGetCode());
        }

        public void Pause()
        {
            // In decode-only mode the tempo channel is not played, so Pause leaves both the
            // channel and the restart flag alone.
            if (CreateStreamInDecodeOnlyMode)
                return;

            if (Bass.BASS_ChannelPause(_bassFxTempoHandle))
            {
                _restart = false;
                return;
            }

            Error("Could not pause BASS channel: {0}", Bass.BASS_ErrorGetCode());
        }

        public void Stop()
        {
            if (Bass.BASS_ChannelStop(_bassFxTempoHandle))
            {
                _restart = true;
                return;
            }

            Error("Could not stop BASS channel: {0}", Bass.BASS_ErrorGetCode());
        }

        public bool TryGetPositionInSeconds(out double pos)
        {
            return TryGetStreamPositionInSeconds(_bassFxTempoHandle, out pos);
        }

        public int GetNumberOfBytesIn(double timeSpan)
        {
            // Converts a duration to a byte count in the tempo channel's sample format; 0 when
            // nothing is loaded.
            return (IsInitialized && _bassFxTempoHandle != 0) ? (int)Bass.BASS_ChannelSeconds2Bytes(_bassFxTempoHandle, timeSpan) : 0;
        }

        /// <summary>
        /// Returns true without filling data when no stream is loaded; false only when BASS reports
        /// -1. The length is in bytes, so the array needs at least half that many shorts.
        /// </summary>
        public bool GetSamples(int lengthInBytes, ref short[] data)
        {
            if (IsInitialized && _bassFxTempoHandle != 0)
            {
                if (Bass.BASS_ChannelGetData(_bassFxTempoHandle, data, lengthInBytes) == -1)
                {
                    Error("Could not get samples for channel: {0}", Bass.BASS_ErrorGetCode());
                    return false;
                }
            }

            return true;
        }

        private bool CreateBassStreamFrom(byte[] streamData, string originalFilePath)
        {
            _streamGcHandle = GCHandle.Alloc(streamData, GCHandleType.Pinned);
            var flags = BASSFlag.BASS_STREAM_DECODE;
            // MPEG files are prescanned so BASS knows their exact length and can seek in them
            // accurately.
            if (IsMpegFile(originalFilePath))
                flags |= BASSFlag.BASS_STREAM_PRESCAN;
            _streamHandle = Bass.BASS_StreamCreateFile(_streamGcHandle.AddrOfPinnedObject(), 0, streamData.Length, flags);
            var success = _streamHandle != 0;
            if (!success)
                Error("Could not load BASS stream from file {0}: {1}", originalFilePath, Bass.BASS_ErrorGetCode());
            return success;
        }

        private bool CreateReverseStreamFrom(string originalFilePath)
        {
            // Created as a decode channel too, so only the tempo channel on top can produce
            // output.
            _bassFxReverseHandle = BassFx.BASS_FX_ReverseCreate(_streamHandle, 2, BASSFlag.BASS_STREAM_DECODE);
            if (_bassFxReverseHandle == 0)
            {
                Error("Could not create BASS FX channel from file {0}: {1}", originalFilePath, Bass.BASS_ErrorGetCode());
                return false;
            }

            // Every new stream starts playing forward.
            IsReversePlayback = false;
            return true;
        }

        private bool CreateTempoStreamFrom(string originalFilePath)
        {
            // In decode-only mode the tempo channel is also decode-only and is read through
            // GetSamples instead of being played.
            var flags = BASSFlag.BASS_AC3_DYNAMIC_RANGE;
            if (CreateStreamInDecodeOnlyMode)
                flags |= BASSFlag.BASS_STREAM_DECODE;
            _bassFxTempoHandle = BassFx.BASS_FX_TempoCreate(_bassFxReverseHandle, flags);
            var success = _bassFxTempoHandle != 0;
            if (success)
            {
                // Read before any rate change is applied, so it reflects the file's own rate.
                _originalSampleRate = SampleRate;

                // A zero cache means a fresh start from the beginning; any other value is applied
                // to the new channel.
                if (_streamPositionCache == 0.0)
                    _restart = true;
                else
                    StreamPositionInSeconds = _streamPositionCache;

                _endOfStreamSyncProc = OnEndOfStream;
                // The end sync sits on the source stream, so it fires when forward decoding
                // reaches the end of the file.
                Bass.BASS_ChannelSetSync(_streamHandle, BASSSync.BASS_SYNC_END, 0, _endOfStreamSyncProc, IntPtr.Zero);

                _startOfStreamSyncProc = OnStartOfStream;
                // The end sync on the reverse channel fires when backward playback reaches the
                // start of the file; the handler acts only in reverse mode.
                Bass.BASS_ChannelSetSync(_bassFxReverseHandle, BASSSync.BASS_SYNC_END, 0, _startOfStreamSyncProc, IntPtr.Zero);

                // Length is taken from the source stream, so tempo and rate changes do not affect
                // it.
                UpdateStreamLength();
            }
            else
                Error("Could not create BASS FX channel from file {0}: {1}", originalFilePath, Bass.BASS_ErrorGetCode());
            return success;
        }

        private void DumpNativeDlls()
        {
            var nativeDlls = new[] { "bass.dll", "bass_fx.dll" };
            nativeDlls.ToList().ForEach(DumpResource);
        }

        private void DumpResource(string unprefixedResourceName)
        {
            var fullResourceName = ResourceNamespace + "." + unprefixedResourceName;
            using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(fullResourceName))
            {
                // A missing resource throws and aborts Initialize before BASS is loaded.
                if (resourceStream == null)
                    throw new InvalidOperationException("Unable to dump resource " + fullResourceName + ".");

                try
                {
                    using (var outputStream = File.Create(unprefixedResourceName))
                        resourceStream.CopyTo(outputStream);
                }
                catch (IOException e)
                {
                    // The file already in the folder is left as it is and used for loading.
                    _log.Error("Unable to dump resource " + unprefixedResourceName + ": " + e.Message);
                    _log.Error("Allowing continuation since this will mostly happen when Daltavia is still open.");
                }
            }
        }

        private void InitializeBass()
        {
            // BASS_Init is only attempted after LoadMe succeeds, and both failures are logged the
            // same way.
            if (!Bass.LoadMe(NativeLibraryDir) || !Bass.BASS_Init(DefaultDevice, DefaultFrequency, BASSInit.BASS_DEVICE_DEFAULT, _windowHandle))
                Error("Could not init BASS: {0}", Bass.BASS_ErrorGetCode());
        }

        private void FreeBass()
        {
            // If BASS_Free fails, the library is left loaded.
            if (!Bass.BASS_Free())
            {
                Error("Could not shut down BASS: {0}", Bass.BASS_ErrorGetCode());
                return;
            }

            Bass.FreeMe();
        }

        private void LoadBassFx()
        {
            if (!BassFx.LoadMe(NativeLibraryDir))
                Error("Unable to load BASS FX: {0}", Bass.BASS_ErrorGetCode());
        }

        private void UnloadBassFx()
        {
            if (!BassFx.FreeMe())
                Error("Unable to unload BASS FX: {0}", Bass.BASS_ErrorGetCode());
        }

        private void UpdateStreamLength()
        {
            var streamBytes = Bass.BASS_ChannelGetLength(_streamHandle, BASSMode.BASS_POS_BYTE);
            StreamLength = Bass.BASS_ChannelBytes2Seconds(_streamHandle, streamBytes);
        }

        private void SetPositionInSeconds(int handle, double pos)
        {
            // Example: with a length of 120 seconds, setting 130 only raises the end flag and
            // leaves the channel position unchanged.
            if (pos >= StreamLength)
                HasReachedEndOfStream = true;
            else
            {
                HasReachedEndOfStream = false;
                if (pos < StreamLength && !Bass.BASS_ChannelSetPosition(handle, pos))
                    Error("Could not set BASS channel position: {0}", Bass.BASS_ErrorGetCode());
            }
        }

        private double GetPositionInSeconds(int handle)
        {
            double position;
            // This is the only failure that throws, and it reaches callers through the
            // StreamPositionInSeconds getter.
            if (!TryGetStreamPositionInSeconds(handle, out position))
                throw new InvalidOperationException("Could not get channel position: " + Bass.BASS_ErrorGetCode());
            return position;
        }

        private bool TryGetStreamPositionInSeconds(int handle, out double position)
        {
            var currentPosition = Bass.BASS_ChannelGetPosition(handle);
            // BASS signals a failed position read with -1, so any negative value is treated as
            // failure and the result is 0.
            if (currentPosition >= 0)
            {
                position = Bass.BASS_ChannelBytes2Seconds(handle, currentPosition);
                return true;
            }

            position = 0.0;
            return false;
        }

        private void OnStartOfStream(int handle, int channel, int data, IntPtr user)
        {
            // Runs from the BASS sync callback; setting IsPlaying pauses the channel and raises
            // IsPlayingChanged from there.
            if (IsReversePlayback)
                IsPlaying = false;
        }

        private void OnEndOfStream(int handle, int channel, int data, IntPtr user)
        {
            // Clearing the restart flag makes the next Play continue from the current position.
            _restart = false;
            HasReachedEndOfStream = true;
        }

        private void EnsureStreamsAreFree()
        {
            // Freed from the top down: tempo, then reverse, then source.
            EnsureStreamIsFree(ref _bassFxTempoHandle);
            EnsureStreamIsFree(ref _bassFxReverseHandle);
            EnsureStreamIsFree(ref _streamHandle);
        }

        private void EnsureStreamIsFree(ref int handle)
        {
            if (handle != 0)
            {
                Bass.BASS_StreamFree(handle);
                handle = 0;
                // Freeing any handle resets the rate baseline.
                _originalSampleRate = 0f;
            }
        }

        private float GetTempoChannelAttribute(BASSAttribute attribute)
        {
            return GetChannelAttribute(attribute, _bassFxTempoHandle);
        }

        private float GetReverseChannelAttribute(BASSAttribute attribute)
        {
            return GetChannelAttribute(attribute, _bassFxReverseHandle);
        }

        private float GetChannelAttribute(BASSAttribute attribute, int channel)
        {
            // On failure the error is logged and 0 is returned.
            float value = 0f;
            if (!Bass.BASS_ChannelGetAttribute(channel, attribute, ref value))
            {
                var error = Bass.BASS_ErrorGetCode();
                Error("Could not get attribute {0}: {1}", attribute, error);
            }

            return value;
        }

        private void SetTempoChannelAttribute(BASSAttribute attribute, float value)
        {
            SetChannelAttribute(attribute, _bassFxTempoHandle, value);
        }

        private void SetReverseChannelAttribute(BASSAttribute attribute, float value)
        {
            SetChannelAttribute(attribute, _bassFxReverseHandle, value);
        }

        private void SetChannelAttribute(BASSAttribute attribute, int channel, float value)
        {
            if (!Bass.BASS_ChannelSetAttribute(channel, attribute, value))
            {
                var error = Bass.BASS_ErrorGetCode();
                Error("Could not set attribute {0}: {1}", attribute, error);
            }
        }

        private void Error(string format, params object[] args)
        {
            _log.Error(string.Format(format, args));
        }

        private static void PreventSplashScreen()
        {
            // Runs before any other BASS call in Initialize.
            BassNet.Registration("registrant@mail.example", "YOUR_BASSNET_REGISTRATION_KEY");
        }

        private static bool IsMpegFile(string filepath)
        {
            var mpegFileExts = new[] {".mp1", ".mp2", ".mp3"};
            // A null path gives an empty extension and therefore false; lowercasing makes the
            // match case-insensitive, so ".MP3" matches.
            var ext = Path.GetExtension(filepath ?? string.Empty).ToLowerInvariant();
            return mpegFileExts.Contains(ext);
        }
    }
}
