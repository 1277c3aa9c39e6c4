// Stand-in for the FMOD sound engine, which can't be had here. It holds only the members that
// AnnotatedSound calls. It plays no sound (a device is not rebuilt): a channel keeps the song's
// clock at real time, and a sound's length is read from the MP3 with NLayer.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE
    }

    public enum TIMEUNIT
    {
        MS = 0x00000001
    }

    public enum CHANNELINDEX
    {
        FREE = -1
    }

    [Flags]
    public enum INITFLAG
    {
        NORMAL = 0x00000000
    }

    [Flags]
    public enum MODE
    {
        SOFTWARE = 0x00000040,
        CREATESTREAM = 0x00000080
    }

    public class VERSION
    {
        public const uint number = 0x00044400;
    }

    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        private List<Channel> mChannels = new List<Channel>();

        public RESULT getVersion(ref uint version)
        {
            version = VERSION.number;
            return RESULT.OK;
        }

        public RESULT init(int maxchannels, INITFLAG flags, IntPtr extradriverdata)
        {
            return RESULT.OK;
        }

        /// <summary>
        /// Opens the file and reads its length; a file that can't be opened or read gives an error.
        /// </summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            try
            {
                using (NLayer.MpegFile file = new NLayer.MpegFile(name))
                {
                    sound = new Sound((uint)file.Duration.TotalMilliseconds);
                }
                return RESULT.OK;
            }
            catch (Exception)
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            channel = new Channel(sound.LengthMS, paused);
            mChannels.Add(channel);
            return RESULT.OK;
        }

        /// <summary>
        /// Ends the channels that have played past their end, as the engine does on its update.
        /// </summary>
        public RESULT update()
        {
            mChannels.RemoveAll(channel => channel.EndIfPlayedOut());
            return RESULT.OK;
        }
    }

    public class Sound
    {
        internal uint LengthMS;

        internal Sound(uint lengthMS)
        {
            LengthMS = lengthMS;
        }

        public RESULT getLength(ref uint length, TIMEUNIT lengthtype)
        {
            length = LengthMS;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// The position is the position last set plus the real time played since, held at the end;
    /// once System.update finds it there, or after stop, the channel is gone and its calls answer
    /// ERR_INVALID_HANDLE.
    /// </summary>
    public class Channel
    {
        private uint mLengthMS;
        private double mStartMS;
        private Stopwatch mClock = new Stopwatch();
        private bool mStopped;
        private float mVolume = 1.0f;

        internal Channel(uint lengthMS, bool paused)
        {
            mLengthMS = lengthMS;
            if (!paused)
                mClock.Start();
        }

        private double PositionMS { get { return Math.Min(mStartMS + mClock.Elapsed.TotalMilliseconds, mLengthMS); } }

        private bool IsValid { get { return !mStopped; } }

        internal bool EndIfPlayedOut()
        {
            mStopped |= PositionMS >= mLengthMS;
            return mStopped;
        }

        public RESULT getPosition(ref uint position, TIMEUNIT postype)
        {
            if (!IsValid)
                return RESULT.ERR_INVALID_HANDLE;
            position = (uint)PositionMS;
            return RESULT.OK;
        }

        public RESULT setPosition(uint position, TIMEUNIT postype)
        {
            if (!IsValid)
                return RESULT.ERR_INVALID_HANDLE;
            mStartMS = position;
            if (mClock.IsRunning)
                mClock.Restart();
            else
                mClock.Reset();
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!IsValid)
                return RESULT.ERR_INVALID_HANDLE;
            mVolume = volume;
            return RESULT.OK;
        }

        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = IsValid;
            return IsValid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!IsValid)
                return RESULT.ERR_INVALID_HANDLE;
            if (paused)
                mClock.Stop();
            else
                mClock.Start();
            return RESULT.OK;
        }

        public RESULT stop()
        {
            if (!IsValid)
                return RESULT.ERR_INVALID_HANDLE;
            mStopped = true;
            return RESULT.OK;
        }
    }
}
