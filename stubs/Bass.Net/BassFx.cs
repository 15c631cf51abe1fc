// Stand-in for Un4seen BASS.NET's BASS_FX add-on (BASS.NET is an audio library and sound device no package registry
// serves). The reverse and tempo channels wrap the channel beneath, sharing its 16-bit PCM WAV samples and position;
// they only change the direction and rate at which that position moves. Nothing reaches a sound device.

using Un4seen.Bass;

namespace Un4seen.Bass.AddOn.Fx
{
    public static class BassFx
    {
        public static bool LoadMe(string path)
        {
            return Bass.Succeed(true);
        }

        public static bool FreeMe()
        {
            return Bass.Succeed(true);
        }

        // The direction (BASS_ATTRIB_REVERSE_DIR) starts backwards, as in BASS_FX; the block length is not needed.
        public static int BASS_FX_ReverseCreate(int channel, float decodingBlockLength, BASSFlag flags)
        {
            return Bass.CreateWrapper(Bass.ChannelKind.Reverse, channel, flags);
        }

        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            return Bass.CreateWrapper(Bass.ChannelKind.Tempo, channel, flags);
        }
    }
}
