using System;

namespace FMOD
{
    /*
        [STRUCTURE]
        [
            [REMARKS]
            Specifies advanced settings for the system object, typically used to allocate resources for certain specific cases.
            
            If non 0, 'cbSize' must equal the sizeof this structure.
            
            Values of 0 specify to use default settings as documented under each structure member, these are configured at System::init time.
 
            [PLATFORMS]
            Win32, Win64, Linux, Linux64, Macintosh, Xbox360, PlayStation3, PlayStation4
        ]
    */
    public struct ADVANCEDSETTINGS
    {
        
	    /// <summary>
	    /// When this is non-zero it must equal the size of this structure, or the settings are not
	    /// accepted by FMOD. A value of 0 in any other field means use the default chosen at
	    /// System::init.
	    /// </summary>
	    public int                  cbsize;                 /* [w]   For future expansion. This structure may get bigger, use this to define which version of the structure you are using. */
	    public int                  maxMPEGcodecs;          /* [rw]  For use in System::setSoftwareFormat and System::getSoftwareFormat, controls maximum number of MPEG/MP3 hardware and software voices FMOD can play at once. */
	    public int                  maxADPCMcodecs;         /* [rw]  For use in System::setSoftwareFormat and System::getSoftwareFormat, controls maximum number of ADPCM hardware and software voices FMOD can play at once. */
	    public int                  maxXMAcodecs;           /* [rw]  For use in System::setSoftwareFormat and System::getSoftwareFormat, controls maximum number of XMA hardware and software voices FMOD can play at once. */
	    public int                  maxPCMcodecs;           /* [rw]  For use in System::setSoftwareFormat and System::getSoftwareFormat, controls maximum number of PCM hardware (Wii) voices FMOD can play at once. */
	    public int                  ASIONumChannels;        /* [rw]  For use in System::setOutput and System::getOutput, controls how many ASIO speakers you want to utilize. Specify the number of speakers you want to use in this variable, then use getASIOSpeakerList to fill a list with speaker names. */
	    /// <summary>
	    /// These pointers are filled by FMOD, and any value set by the caller is not used as input.
	    /// </summary>
	    public IntPtr               ASIOChannelList;        /* [r]   For use in System::setOutput and System::getOutput, use this function after an init to fill a list of speaker names corresponding to the speaker count set to via System::getOutput. Initialization with FMOD_INIT_ENABLE_PROFILE is required for this to return device info. */
	    public IntPtr               ASIOSpeakerList;        /* [r]   For use in System::setOutput and System::getOutput, use this function after an init to fill a list of speaker enumerations corresponding to the speaker count set to via System::setOutput. Initialization with FMOD_INIT_ENABLE_PROFILE is required for this to return device info. */
	    public int                  max3DReverbDSPs;        /* [rw]  For use with FMOD_INIT_PROFILE_ENABLE, to utilize the profile 3D reverb and to adjust the maximum properties available. Specifies the maximum number of 3D reverb objects available for FMOD's internal reverb. */
	    /// <summary>
	    /// These are angles in degrees in the range 0 to 360. The minimum should not be greater
	    /// than the maximum.
	    /// </summary>
	    public float                HRTFMinAngle;           /* [rw]  For use with FMOD_SPEAKERMODE_STEREO using a HRTF DSP effect. Specifies the angle range (0 - 360) of a 2D stereo or binaural pan, where 0 means the sounds are locked to the speakers and 360 means the sounds will be positioned like the speakers are the apex of a cone. */
	    public float                HRTFMaxAngle;           /* [rw]  For use with FMOD_SPEAKERMODE_STEREO using a HRTF DSP effect. Specifies the angle range (0 - 360) of a 3D stereo or binaural pan, where 0 means the sounds are locked to the speakers and 360 means the sounds will be positioned like the speakers are the apex of a cone. */
	    public float                HRTFFreq;               /* [rw]  For use with FMOD_SPEAKERMODE_STEREO using a HRTF DSP effect. Specifies the cutoff frequency (in Hz) of the stereo headphone setting. */
	    public float                vol0virtualvol;         /* [rw]  For use with the virtual voice system, specifies what the virtual voices will mix at when they are completely silent. Use this to reduce virtual voice 'pops' which could occur due to stopping inaudible sounds. It will cost a tiny amount of cpu per voice to add this effect. */
        /// <summary>
        /// A queue that is too small for the Studio commands issued in one update causes the update
        /// to stall.
        /// </summary>
        public int                  eventqueuesize;         /* [rw ] For use with Studio::System::initialize, specifies the size of the Studio asynchronous event command queue.  To avoid stalls this number should be tailored to the approximate maximum you expect to use in a single studio system update. */
        /// <summary>
        /// The size is in raw samples, not bytes. It applies only to sounds created as compressed
        /// samples.
        /// </summary>
        public uint defaultDecodeBufferSize;                /* [rw ] For use with creating sounds wit the FMOD_CREATECOMPRESSEDSAMPLE flag, in raw sample size, specifies the decode buffer sized used in the intermediate decoding stage. */
                                                            
        /// <summary>
        /// This is a pointer to a native string, and the memory it points at must stay valid while
        /// FMOD reads it.
        /// </summary>
        public IntPtr debugLogFilename;


        // Tool only. Specifies the TCP port that the profiler should attach to.
        public UInt16 profileport;
    }
}
