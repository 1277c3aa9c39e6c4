/*
 * Plays one sound through FMOD and raises three kinds of event as playback passes times read from
 * a tab-separated label file. Construction loads the sound, parses the labels into three
 * time-sorted lists (instant events, range begins, range ends), and points one enumerator per list
 * at its first entry. Each Update call, which the caller must keep making, reads the channel
 * position and raises every pending entry whose time has been reached, advancing that list's
 * enumerator. Play and the Position setter rewind or skip the enumerators, so entries before the
 * new position are passed over rather than raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AnnotatedSound
{
    class AnnotatedSound
    {
        /// <summary>
        /// Compares by time alone, so List.Sort orders annotations by time; entries with equal
        /// times end up in no guaranteed order, since List.Sort is not stable.
        /// </summary>
        private struct Annotation : IComparable
        {
            public double time;
            public string name;
            public Dictionary<string, string> attributes;

            public Annotation(double time, string name, Dictionary<string, string> attributes)
            {
                this.time = time;
                this.name = name;
                this.attributes = attributes;
            }

            public int CompareTo(object obj)
            {
                if (obj is Annotation)
                    return time.CompareTo(((Annotation)obj).time);
                
                throw new ArgumentException("Annotation don't compare well with other objects.");
            }
        }

        public delegate void Event(double timestamp, string eventName, Dictionary<string, string> attributes);
        public event Event onEvent;
        public event Event onBeginEvent;
        public event Event onEndEvent;

        private FMOD.System mSystem;
        /// <summary>
        /// Set only in InitializeFMOD, so a system passed in by the caller is never updated here
        /// and is left to its owner.
        /// </summary>
        private bool mSystemNeedsUpdate;
        private FMOD.Sound mSound;
        private uint mDurationMS;
        private FMOD.Channel mChannel;
        private bool mUseEventAttributes = true;
        private List<Annotation> mEvents = new List<Annotation>();
        private List<Annotation> mBeginEvents = new List<Annotation>();
        private List<Annotation> mEndEvents = new List<Annotation>();
        /// <summary>
        /// Each enumerator is paired with a flag that records whether its last MoveNext succeeded,
        /// because Current has no usable value once a list is exhausted.
        /// </summary>
        private IEnumerator<Annotation> mCurrentEvent;
        private bool mCurrentEventIsValid;
        private IEnumerator<Annotation> mCurrentBeginEvent;
        private bool mCurrentBeginEventIsValid;
        private IEnumerator<Annotation> mCurrentEndEvent;
        private bool mCurrentEndEventIsValid;

        public AnnotatedSound(string soundFilename, string eventFilename)
            : this(soundFilename, eventFilename, null)
        {
        }

        public AnnotatedSound(string soundFilename, string eventFilename, FMOD.System system)
        {
            // With no shared system, this object creates and owns its own.
            if (system == null)
                InitializeFMOD();
            else
                mSystem = system;
            LoadSound(soundFilename);
            LoadEvents(eventFilename);
            // Points every enumerator at its list's first entry, so events can fire as soon as a
            // channel plays.
            ResyncPendingEvents(0);
        }
        public TimeSpan Duration { get { return TimeSpan.FromMilliseconds(mDurationMS); } }
        public float DurationMS { get { return mDurationMS; } }
        public uint Position
        {
            get
            {
                if (mChannel != null)
                {
                    uint pos = 0;
                    FMOD.RESULT result = mChannel.getPosition(ref pos, FMOD.TIMEUNIT.MS);
                    if (result != FMOD.RESULT.OK)
                        throw new Exception("Unable to determine the playback pos of the sound.");
                    return pos;
                }
                else
                    return 0;
            }
            set
            {
                if (mChannel != null)
                {
                    // Keeps the seek inside the sound; e.g. a 180000 ms sound asked for 200000
                    // seeks to 179999.
                    value = Math.Max(Math.Min(mDurationMS - 1, value), 0);
                    FMOD.RESULT result = mChannel.setPosition(value, FMOD.TIMEUNIT.MS);
                    if (result != FMOD.RESULT.OK)
                        throw new Exception("Unable to set the playback pos of the sound.");
                    // Re-aims the enumerators at the new spot, so a forward seek does not fire a
                    // burst of skipped events and a backward seek makes earlier ones fire again.
                    ResyncPendingEvents(value);
                }
            }
        }
        public void Play()
        {
            Play(false);
        }
        public void Play(bool silent)
        {
            // Stopping first keeps at most one channel alive, and the resync makes events from
            // time zero fire again.
            Stop();
            ResyncPendingEvents(0);
            FMOD.RESULT result = mSystem.playSound(FMOD.CHANNELINDEX.FREE, mSound, false, ref mChannel);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to play sound");
            // A silent play still runs the channel at zero volume, so position and events keep
            // advancing.
            if (silent)
                mChannel.setVolume(0.0f);
        }
        public void Pause()
        {
            // With no channel (before Play, or after Stop or the song's end) there is nothing to
            // pause.
            if (mChannel == null)
                return;
            bool playing = false;
            FMOD.RESULT result = mChannel.isPlaying(ref playing);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to determine if sound to pause is playing");
            if (playing)
            {
                result = mChannel.setPaused(true);
                if (result != FMOD.RESULT.OK)
                    throw new Exception("Failed to pause the sound.");
            }
        }
        /// <summary>
        /// Scrubs the music so that the position is some number of seconds into the song.
        /// </summary>
        /// <param name="timeInSec">How many seconds to scrub the music to.</param>
        public void ScrubToTime(float timeInSec)
        {
            // Converts seconds to milliseconds and clamps before the uint cast so a negative time
            // becomes 0; e.g. 2.5 gives 2500. The Position setter does nothing while no channel
            // exists.
            Position = (uint)System.Math.Min(System.Math.Max(0, timeInSec * 1000f), DurationMS - 1f);
        }

        /// <summary>
        /// Mirrors Pause: acts only on an existing channel that reports playing.
        /// </summary>
        public void Resume()
        {
            if (mChannel == null)
                return;
            bool playing = false;
            FMOD.RESULT result = mChannel.isPlaying(ref playing);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to determine if sound to pause is playing");
            if (playing)
            {
                result = mChannel.setPaused(false);
                if (result != FMOD.RESULT.OK)
                    throw new Exception("Failed to pause the sound.");
            }
        }
        public void Stop()
        {
            if (mChannel != null)
            {
                mChannel.stop();
                // Dropping the channel makes Position read 0 and stops Update from raising events
                // until the next Play.
                mChannel = null;
            }
        }
        public void Update()
        {
            // Only a system created by this object is pumped here.
            if (mSystemNeedsUpdate)
                mSystem.update();
            if (mChannel != null)
            {
                bool playing = false;
                FMOD.RESULT result = mChannel.isPlaying(ref playing);
                if (result != FMOD.RESULT.OK && FMOD.RESULT.ERR_INVALID_HANDLE != result)
                    throw new Exception("Failed to determing if channel is playing");
                // An invalid handle is taken to mean the channel is gone, so it is dropped instead
                // of raising an error.
                if (FMOD.RESULT.ERR_INVALID_HANDLE == result)
                    mChannel = null;
                if (playing)
                {
                    uint posMS = 0;
                    result = mChannel.getPosition(ref posMS, FMOD.TIMEUNIT.MS);
                    if (result != FMOD.RESULT.OK)
                        throw new Exception("Failed to determing playback position");
                    // Positions come in milliseconds but annotation times are seconds; e.g. 1500
                    // ms becomes 1.5.
                    EmitEvents(posMS * 0.001);
                }
            }
        }
        private void InitializeFMOD()
        {
            FMOD.RESULT result = FMOD.Factory.System_Create(ref mSystem);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to create FMOD system");
            uint version = 0;
            result = mSystem.getVersion(ref version);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to get FMOD version");

            // Requires the running FMOD library to be at least the version the wrapper constants
            // declare.
            if (version < FMOD.VERSION.number)
            {
                throw new Exception("Error!  You are using an old version of FMOD " +
                    version.ToString("X") + ".  This program requires " + FMOD.VERSION.number.ToString("X") + ".");
            }

            // Allows up to 32 channels at once.
            result = mSystem.init(32, FMOD.INITFLAG.NORMAL, (IntPtr)null);
            if (result != FMOD.RESULT.OK)
                throw new Exception("Failed to initialize FMOD system");
            mSystemNeedsUpdate = true;
        }
        private void LoadSound(string soundFilename)
        {
            // CREATESTREAM streams the file from disk rather than decoding it all into memory at
            // load.
            FMOD.RESULT result = mSystem.createSound(soundFilename, FMOD.MODE.SOFTWARE | FMOD.MODE.CREATESTREAM, ref mSound);
            if (result != FMOD.RESULT.OK)
                throw new FileLoadException("FMod failed to load " + soundFilename);
            if (mSound != null)
            {
                // The length in milliseconds backs Duration and the clamping in Position and
                // ScrubToTime.
                result = mSound.getLength(ref mDurationMS, FMOD.TIMEUNIT.MS);
                if (result != FMOD.RESULT.OK)
                    throw new Exception("determine the length of the sound.");
            }
        }
        private void LoadEvents(string eventFilename)
        {
            using StreamReader reader = new StreamReader(eventFilename);
            string line = reader.ReadLine();
            while (line != null)
            {
                // Each line holds begin seconds, end seconds and a name separated by tabs, the
                // times with a '.' whatever the machine's locale. A line with fewer than three
                // fields, or with times that will not parse, throws.
                string[] parts = line.Split('\t');
                double beginTime = double.Parse(parts[0], CultureInfo.InvariantCulture);
                double endTime = double.Parse(parts[1], CultureInfo.InvariantCulture);
                string eventName = parts[2];
                Dictionary<string, string> attributes = null;
                if (mUseEventAttributes)
                {
                    // Splits at the first ':' only; e.g. "kick:vel=3;hand=L" gives name "kick"
                    // with attributes vel=3 and hand=L. A name with no colon keeps null
                    // attributes, and handlers receive that null.
                    string[] splitEvent = eventName.Split(new char[] { ':' }, 2);
                    eventName = splitEvent[0];
                    if (splitEvent.Length > 1)
                        attributes = ParseAttributes(splitEvent[1]);
                }

                // Equal begin and end make an instant event; otherwise the begin and end entries
                // share one attribute dictionary.
                if (beginTime == endTime)
                    mEvents.Add(new Annotation(beginTime, eventName, attributes));
                else
                {
                    mBeginEvents.Add(new Annotation(beginTime, eventName, attributes));
                    mEndEvents.Add(new Annotation(endTime, eventName, attributes));
                }

                line = reader.ReadLine();
            }

            // Sorting is required, since EmitEvents stops at the first entry later than the
            // playback time.
            mEvents.Sort();
            mBeginEvents.Sort();
            mEndEvents.Sort();
        }
        private Dictionary<string, string> ParseAttributes(string attributeString)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // A later duplicate key overwrites an earlier one ("a=1;a=2" gives a=2), text after a
            // second '=' is dropped, and a pair with no '=' throws.
            string[] attrPairs = attributeString.Split(new char[] { ';' });
            foreach (string attrPair in attrPairs)
            {
                string[] parts = attrPair.Split(new char[] { '=' });
                attributes[parts[0]] = parts[1];
            }
            return attributes;
        }
        /// <summary>
        /// Takes milliseconds while annotation times are seconds, hence the factor of 1000. Each
        /// list restarts from the beginning and skips entries strictly before the position, so one
        /// exactly at it stays pending; e.g. times 1, 2, 3 s with position 2000 leave the 2 s entry
        /// current.
        /// </summary>
        private void ResyncPendingEvents(double positionMS)
        {
            mCurrentEvent = mEvents.GetEnumerator();
            do
            {
                mCurrentEventIsValid = mCurrentEvent.MoveNext();
            }
            while (mCurrentEventIsValid && mCurrentEvent.Current.time * 1000 < positionMS);

            mCurrentBeginEvent = mBeginEvents.GetEnumerator();
            do
            {
                mCurrentBeginEventIsValid = mCurrentBeginEvent.MoveNext();
            }
            while (mCurrentBeginEventIsValid && mCurrentBeginEvent.Current.time * 1000 < positionMS);

            mCurrentEndEvent = mEndEvents.GetEnumerator();
            do
            {
                mCurrentEndEventIsValid = mCurrentEndEvent.MoveNext();
            }
            while (mCurrentEndEventIsValid && mCurrentEndEvent.Current.time * 1000 < positionMS);
        }
        /// <summary>
        /// Takes seconds and raises each entry with time at or before it, in time order within each
        /// list; within one call all instant events come first, then begins, then ends.
        /// </summary>
        private void EmitEvents(double playbackTime)
        {
            while (mCurrentEventIsValid && mCurrentEvent.Current.time <= playbackTime)
            {
                if (onEvent != null)
                    onEvent(mCurrentEvent.Current.time, mCurrentEvent.Current.name, mCurrentEvent.Current.attributes);
                // The enumerator advances even with no subscriber, so an event missed that way is
                // not raised later.
                mCurrentEventIsValid = mCurrentEvent.MoveNext();
            }

            while (mCurrentBeginEventIsValid && mCurrentBeginEvent.Current.time <= playbackTime)
            {
                if (onBeginEvent != null)
                    onBeginEvent(mCurrentBeginEvent.Current.time, mCurrentBeginEvent.Current.name, mCurrentBeginEvent.Current.attributes);
                mCurrentBeginEventIsValid = mCurrentBeginEvent.MoveNext();
            }

            while (mCurrentEndEventIsValid && mCurrentEndEvent.Current.time <= playbackTime)
            {
                if (onEndEvent != null)
                    onEndEvent(mCurrentEndEvent.Current.time, mCurrentEndEvent.Current.name, mCurrentEndEvent.Current.attributes);
                mCurrentEndEventIsValid = mCurrentEndEvent.MoveNext();
            }
        }
    }
}
