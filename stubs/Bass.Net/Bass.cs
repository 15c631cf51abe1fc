// Stand-in for Un4seen BASS.NET, an audio library (and sound device) that no package registry serves.
// It decodes 16-bit PCM WAV only, keeps the samples in managed memory and reaches no sound device: a playing
// channel's position just moves with the clock. Only the members AudioManager calls are here; the enum values
// are those of the BASS and BASS_FX API.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
        BASS_ACTIVE_PAUSED = 3,
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_FREQ = 1,
        BASS_ATTRIB_VOL = 2,
        BASS_ATTRIB_PAN = 3,
        BASS_ATTRIB_TEMPO = 0x10000,
        BASS_ATTRIB_TEMPO_PITCH = 0x10001,
        BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS = 0x10013,
        BASS_ATTRIB_TEMPO_OPTION_SEEKWINDOW_MS = 0x10014,
        BASS_ATTRIB_REVERSE_DIR = 0x11000,
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_AC3_DYNAMIC_RANGE = 0x800,
        BASS_STREAM_PRESCAN = 0x20000,
        BASS_STREAM_DECODE = 0x200000,
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
    }

    public enum BASSMode
    {
        BASS_POS_BYTE = 0,
    }

    [Flags]
    public enum BASSSync
    {
        BASS_SYNC_END = 2,
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_POSITION = 7,
        BASS_ERROR_INIT = 8,
        BASS_ERROR_ALREADY = 14,
        BASS_ERROR_ILLTYPE = 19,
        BASS_ERROR_ILLPARAM = 20,
        BASS_ERROR_DEVICE = 23,
        BASS_ERROR_NOPLAY = 24,
        BASS_ERROR_NOTAVAIL = 37,
        BASS_ERROR_DECODE = 38,
        BASS_ERROR_FILEFORM = 41,
    }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public static class BassNet
    {
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    public static class Bass
    {
        internal enum ChannelKind
        {
            Stream,
            Reverse,
            Tempo,
        }

        // The decoded samples of a stream, shared with the channels that wrap it, and the one position they share.
        internal sealed class Samples
        {
            public short[] Data;
            public int Channels;
            public int Frequency;
            public long Position;

            public int BlockAlign
            {
                get { return Channels * 2; }
            }

            public long Length
            {
                get { return Data.Length * 2L; }
            }
        }

        internal sealed class Channel
        {
            public int Handle;
            public ChannelKind Kind;
            public Samples Samples;
            public Channel Below;
            public bool Decode;
            public readonly Dictionary<BASSAttribute, float> Attributes = new Dictionary<BASSAttribute, float>();
            public readonly List<Sync> Syncs = new List<Sync>();
            public BASSActive State = BASSActive.BASS_ACTIVE_STOPPED;
            public long LastTicks;
            public double PendingFrames;
        }

        internal sealed class Sync
        {
            public int Handle;
            public int Channel;
            public SYNCPROC Proc;
            public IntPtr User;
        }

        private static readonly object Gate = new object();
        private static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static List<Sync> _dueSyncs = new List<Sync>();
        private static bool _initialized;
        private static int _nextChannelHandle = 1;
        private static int _nextSyncHandle = 1;

        [ThreadStatic]
        private static BASSError _error;

        /// <summary>
        /// The path is ignored and nothing is loaded; in BASS.NET this call loads the native BASS
        /// library from that path.
        /// </summary>
        public static bool LoadMe(string path)
        {
            return Succeed(true);
        }

        /// <summary>
        /// Frees nothing; in BASS.NET this unloads the library that LoadMe loaded.
        /// </summary>
        public static bool FreeMe()
        {
            return Succeed(true);
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return _error;
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            return Locked(() =>
            {
                // Only -1 (default device) and 0 (no sound) pass here, while BASS also accepts the
                // number of any real output device; freq, flags and win are ignored.
                if (device != -1 && device != 0)
                    return Fail(BASSError.BASS_ERROR_DEVICE, false);
                if (_initialized)
                    return Fail(BASSError.BASS_ERROR_ALREADY, false);

                _initialized = true;
                return Succeed(true);
            });
        }

        public static bool BASS_Free()
        {
            return Locked(() =>
            {
                if (!_initialized)
                    return Fail(BASSError.BASS_ERROR_INIT, false);

                Channels.Clear();
                _initialized = false;
                return Succeed(true);
            });
        }

        // As in BASS 2.4, the offset is only used for files, not for memory: the block is `length` bytes at `memory`.
        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            return Locked(() =>
            {
                if (!_initialized)
                    return Fail(BASSError.BASS_ERROR_INIT, 0);
                if (memory == IntPtr.Zero || length <= 0 || length > int.MaxValue)
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);

                // The block is copied, so the caller may free its memory after this call; BASS
                // reads the caller's memory in place and needs it kept until the stream is freed.
                var bytes = new byte[length];
                Marshal.Copy(memory, bytes, 0, bytes.Length);
                var samples = DecodeWave(bytes);
                if (samples == null)
                    return Fail(BASSError.BASS_ERROR_FILEFORM, 0);

                // Of the flags only BASS_STREAM_DECODE has any effect; the others are ignored.
                var channel = AddChannel(ChannelKind.Stream, samples, null, flags);
                return Succeed(channel.Handle);
            });
        }

        public static bool BASS_StreamFree(int handle)
        {
            return Locked(() =>
            {
                if (!Channels.Remove(handle))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);

                return Succeed(true);
            });
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (channel.Decode)
                    return Fail(BASSError.BASS_ERROR_DECODE, false);

                Advance(channel.Samples);
                if (restart)
                {
                    channel.Samples.Position = 0;
                    channel.PendingFrames = 0.0;
                }
                channel.State = BASSActive.BASS_ACTIVE_PLAYING;
                channel.LastTicks = Clock.ElapsedTicks;
                return Succeed(true);
            });
        }

        public static bool BASS_ChannelPause(int handle)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (channel.Decode)
                    return Fail(BASSError.BASS_ERROR_DECODE, false);

                Advance(channel.Samples);
                if (channel.State == BASSActive.BASS_ACTIVE_PAUSED)
                    return Fail(BASSError.BASS_ERROR_ALREADY, false);
                if (channel.State != BASSActive.BASS_ACTIVE_PLAYING)
                    return Fail(BASSError.BASS_ERROR_NOPLAY, false);

                channel.State = BASSActive.BASS_ACTIVE_PAUSED;
                return Succeed(true);
            });
        }

        public static bool BASS_ChannelStop(int handle)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);

                Advance(channel.Samples);
                channel.State = BASSActive.BASS_ACTIVE_STOPPED;
                return Succeed(true);
            });
        }

        // A decoding channel is "playing" while it has data left in its direction, as in BASS.
        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, BASSActive.BASS_ACTIVE_STOPPED);

                Advance(channel.Samples);
                if (!channel.Decode)
                    return Succeed(channel.State);

                return Succeed(IsAtEnd(channel) ? BASSActive.BASS_ACTIVE_STOPPED : BASSActive.BASS_ACTIVE_PLAYING);
            });
        }

        public static long BASS_ChannelGetLength(int handle, BASSMode mode)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1L);
                if (mode != BASSMode.BASS_POS_BYTE)
                    return Fail(BASSError.BASS_ERROR_NOTAVAIL, -1L);

                return Succeed(channel.Samples.Length);
            });
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1L);

                Advance(channel.Samples);
                return Succeed(channel.Samples.Position);
            });
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);

                var samples = channel.Samples;
                var position = SecondsToBytes(samples, seconds);
                if (position < 0 || position > samples.Length)
                    return Fail(BASSError.BASS_ERROR_POSITION, false);

                Advance(samples);
                samples.Position = position;
                return Succeed(true);
            });
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long position)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1.0);
                if (position < 0)
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, -1.0);

                var samples = channel.Samples;
                return Succeed((double)position / ((double)samples.Frequency * samples.BlockAlign));
            });
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double seconds)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1L);
                if (seconds < 0.0 || double.IsNaN(seconds))
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, -1L);

                return Succeed(SecondsToBytes(channel.Samples, seconds));
            });
        }

        // Hands out whole sample frames from the current position in the channel's direction and moves the position.
        public static int BASS_ChannelGetData(int handle, short[] buffer, int length)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1);
                // BASS also returns data from a playing channel's buffer, but here only decoding
                // channels give data and others fail with BASS_ERROR_NOTAVAIL. length is only a
                // byte count here, while BASS also reads flag bits such as FFT requests in it.
                if (!channel.Decode)
                    return Fail(BASSError.BASS_ERROR_NOTAVAIL, -1);
                if (buffer == null || length < 0)
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, -1);

                var samples = channel.Samples;
                Advance(samples);

                var direction = Direction(channel);
                var frameCount = Math.Min(length, buffer.Length * 2L) / samples.BlockAlign;
                var framesLeft = (direction > 0 ? samples.Length - samples.Position : samples.Position) / samples.BlockAlign;
                frameCount = Math.Min(frameCount, framesLeft);

                var firstFrame = samples.Position / samples.BlockAlign;
                if (direction > 0)
                {
                    Array.Copy(samples.Data, firstFrame * samples.Channels, buffer, 0, frameCount * samples.Channels);
                }
                else
                {
                    for (long i = 0; i < frameCount; i++)
                        Array.Copy(samples.Data, (firstFrame - 1 - i) * samples.Channels, buffer, i * samples.Channels, samples.Channels);
                }

                var byteCount = frameCount * samples.BlockAlign;
                Move(samples, direction * byteCount);
                return Succeed((int)byteCount);
            });
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, 0);
                // Only end syncs are taken, and param is ignored; BASS also offers other types
                // such as position, stall and free syncs, which fail here with BASS_ERROR_ILLTYPE.
                if (type != BASSSync.BASS_SYNC_END)
                    return Fail(BASSError.BASS_ERROR_ILLTYPE, 0);
                if (proc == null)
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);

                var sync = new Sync { Handle = _nextSyncHandle++, Channel = handle, Proc = proc, User = user };
                channel.Syncs.Add(sync);
                return Succeed(sync.Handle);
            });
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var result = 0f;
            var success = Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (!channel.Attributes.TryGetValue(attrib, out result))
                    return Fail(BASSError.BASS_ERROR_ILLTYPE, false);

                return Succeed(true);
            });

            if (success)
                value = result;
            return success;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            return Locked(() =>
            {
                var channel = Find(handle);
                if (channel == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (!channel.Attributes.ContainsKey(attrib))
                    return Fail(BASSError.BASS_ERROR_ILLTYPE, false);
                if (float.IsNaN(value))
                    return Fail(BASSError.BASS_ERROR_ILLPARAM, false);

                // The attribute may change the rate or direction: bring the position up to date first.
                Advance(channel.Samples);
                if (attrib == BASSAttribute.BASS_ATTRIB_FREQ && value <= 0f)
                    value = channel.Samples.Frequency;
                else if (attrib == BASSAttribute.BASS_ATTRIB_REVERSE_DIR)
                    value = value < 0f ? -1f : 1f;

                channel.Attributes[attrib] = value;
                return Succeed(true);
            });
        }

        internal static int CreateWrapper(ChannelKind kind, int handle, BASSFlag flags)
        {
            return Locked(() =>
            {
                var below = Find(handle);
                if (below == null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, 0);
                if (!below.Decode)
                    return Fail(BASSError.BASS_ERROR_DECODE, 0);

                var channel = AddChannel(kind, below.Samples, below, flags);
                return Succeed(channel.Handle);
            });
        }

        private static Channel AddChannel(ChannelKind kind, Samples samples, Channel below, BASSFlag flags)
        {
            var channel = new Channel
            {
                Handle = _nextChannelHandle++,
                Kind = kind,
                Samples = samples,
                Below = below,
                Decode = (flags & BASSFlag.BASS_STREAM_DECODE) != 0,
            };

            channel.Attributes[BASSAttribute.BASS_ATTRIB_FREQ] = samples.Frequency;
            channel.Attributes[BASSAttribute.BASS_ATTRIB_VOL] = 1f;
            channel.Attributes[BASSAttribute.BASS_ATTRIB_PAN] = 0f;
            if (kind == ChannelKind.Reverse)
            {
                channel.Attributes[BASSAttribute.BASS_ATTRIB_REVERSE_DIR] = -1f;
            }
            else if (kind == ChannelKind.Tempo)
            {
                channel.Attributes[BASSAttribute.BASS_ATTRIB_TEMPO] = 0f;
                channel.Attributes[BASSAttribute.BASS_ATTRIB_TEMPO_PITCH] = 0f;
                channel.Attributes[BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS] = 82f;
                channel.Attributes[BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEEKWINDOW_MS] = 14f;
            }

            Channels.Add(channel.Handle, channel);
            return channel;
        }

        private static Channel Find(int handle)
        {
            Channel channel;
            return Channels.TryGetValue(handle, out channel) ? channel : null;
        }

        // +1 reads forwards, -1 backwards: the product of the reverse directions down to the stream.
        private static int Direction(Channel channel)
        {
            var direction = 1;
            for (var c = channel; c != null; c = c.Below)
            {
                if (c.Kind == ChannelKind.Reverse && c.Attributes[BASSAttribute.BASS_ATTRIB_REVERSE_DIR] < 0f)
                    direction = -direction;
            }
            return direction;
        }

        private static long EndOf(Channel channel)
        {
            return Direction(channel) > 0 ? channel.Samples.Length : 0;
        }

        private static bool IsAtEnd(Channel channel)
        {
            return channel.Samples.Position == EndOf(channel);
        }

        private static double PlaybackRate(Channel channel)
        {
            var rate = (double)channel.Attributes[BASSAttribute.BASS_ATTRIB_FREQ] / channel.Samples.Frequency;
            if (channel.Kind == ChannelKind.Tempo)
                rate *= (100.0 + channel.Attributes[BASSAttribute.BASS_ATTRIB_TEMPO]) / 100.0;
            return Math.Max(0.0, rate);
        }

        private static long SecondsToBytes(Samples samples, double seconds)
        {
            var frames = (long)Math.Floor(seconds * samples.Frequency + 1e-6);
            return frames * samples.BlockAlign;
        }

        // Moves the playing channels over these samples on by the time passed since they were last brought up to date.
        private static void Advance(Samples samples)
        {
            var now = Clock.ElapsedTicks;
            foreach (var channel in Channels.Values)
            {
                if (channel.Samples != samples || channel.State != BASSActive.BASS_ACTIVE_PLAYING)
                    continue;

                var seconds = (now - channel.LastTicks) / (double)Stopwatch.Frequency;
                channel.LastTicks = now;
                channel.PendingFrames += seconds * samples.Frequency * PlaybackRate(channel);
                var frames = (long)Math.Floor(channel.PendingFrames);
                channel.PendingFrames -= frames;

                Move(samples, Direction(channel) * frames * samples.BlockAlign);
                if (IsAtEnd(channel))
                    channel.State = BASSActive.BASS_ACTIVE_STOPPED;
            }
        }

        // Moves the shared position (clamped to the data) and queues the end syncs of the channels whose end it reached.
        private static void Move(Samples samples, long byteCount)
        {
            var from = samples.Position;
            var to = Math.Max(0, Math.Min(samples.Length, from + byteCount));
            samples.Position = to;
            if (to == from)
                return;

            var moving = to > from ? 1 : -1;
            foreach (var channel in Channels.Values)
            {
                if (channel.Samples == samples && channel.Syncs.Count > 0 && Direction(channel) == moving && to == EndOf(channel))
                    _dueSyncs.AddRange(channel.Syncs);
            }
        }

        // Runs a call under the lock, then the syncs it made due, outside the lock and keeping the call's error code.
        private static T Locked<T>(Func<T> call)
        {
            T result;
            List<Sync> due;
            lock (Gate)
            {
                result = call();
                due = _dueSyncs;
                if (due.Count > 0)
                    _dueSyncs = new List<Sync>();
            }

            if (due.Count > 0)
            {
                var error = _error;
                // Syncs run on the thread whose call reached the end, after the lock is released,
                // while BASS calls them from a thread of its own. A playing channel's end sync
                // fires only when some call brings the position up to date, not when the clock
                // passes the end.
                foreach (var sync in due)
                    sync.Proc(sync.Handle, sync.Channel, 0, sync.User);
                _error = error;
            }
            return result;
        }

        internal static T Succeed<T>(T result)
        {
            _error = BASSError.BASS_OK;
            return result;
        }

        private static T Fail<T>(BASSError error, T result)
        {
            _error = error;
            return result;
        }

        // A RIFF/WAVE file with 16-bit PCM samples ("fmt " and "data" chunks; other chunks skipped), or null.
        private static Samples DecodeWave(byte[] file)
        {
            if (file.Length < 12 || ChunkId(file, 0) != "RIFF" || ChunkId(file, 8) != "WAVE")
                return null;

            var channels = 0;
            var frequency = 0;
            var dataOffset = -1L;
            var dataLength = 0L;
            var offset = 12L;
            while (offset + 8 <= file.Length)
            {
                var id = ChunkId(file, offset);
                long size = BitConverter.ToUInt32(file, (int)offset + 4);
                var body = offset + 8;
                var available = Math.Min(size, file.Length - body);

                if (id == "fmt ")
                {
                    if (available < 16)
                        return null;

                    var format = BitConverter.ToUInt16(file, (int)body);
                    channels = BitConverter.ToUInt16(file, (int)body + 2);
                    frequency = BitConverter.ToInt32(file, (int)body + 4);
                    var blockAlign = BitConverter.ToUInt16(file, (int)body + 12);
                    var bitsPerSample = BitConverter.ToUInt16(file, (int)body + 14);

                    // WAVE_FORMAT_EXTENSIBLE names the real format in the first two bytes of its sub-format GUID.
                    if (format == 0xFFFE && available >= 26)
                        format = BitConverter.ToUInt16(file, (int)body + 24);
                    if (format != 1 || bitsPerSample != 16 || channels < 1 || frequency < 1 || blockAlign != channels * 2)
                        return null;
                }
                else if (id == "data" && dataOffset < 0)
                {
                    dataOffset = body;
                    dataLength = available;
                }

                offset = body + size + (size & 1);
            }

            if (channels == 0 || dataOffset < 0)
                return null;

            dataLength -= dataLength % (channels * 2);
            var data = new short[dataLength / 2];
            Buffer.BlockCopy(file, (int)dataOffset, data, 0, (int)dataLength);

            return new Samples { Data = data, Channels = channels, Frequency = frequency };
        }

        private static string ChunkId(byte[] file, long offset)
        {
            return System.Text.Encoding.ASCII.GetString(file, (int)offset, 4);
        }
    }
}
