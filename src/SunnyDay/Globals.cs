using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SunnyDay
{
    /// <summary>
    /// Put all static common objects in a single, easy to get access
    /// </summary>
    class Globals
    {
        // the quick accessors to all commonly needed things
        public static ContentManager Content;
        public static SpriteBatch Batch;
        public static IsoEngine Iso;
        public static SpriteFont DebugFont;

        public static GraphicsDevice Device;

        // the song and its annotations
        public static AnnotatedSound.AnnotatedSound SoundTrack;
        public const string SongFilename = "Content/Sound/03 - Vib Ribbon - Vib Ribbon OST - Sunny Day.mp3";
        public const string SongLabelFilename = "Content/Sound/SunnyDayLabels.txt";

        public static bool SILENT_MODE = false;


        // constants that determine the 3D nature of our display

        /// <summary>
        /// Present the game in an 3D isometric map.
        /// </summary>
        public const bool IsometricPerspective3D = true;

        // cloud drawing constants
        public static Color CloudColor = new Color(255, 255, 255, 192);
        public static Color ShadowColor = new Color(16, 16, 16, 128);
        /// <summary>
        /// Only cloud alpha above this value (0..255) counts toward shadow.
        /// </summary>
        public static byte CloudAlphaThresholdForShadow = 32;
        public static bool EnableCloudDebugging = false;
        /// <summary>
        /// Measured in tiles beyond each edge of the map.
        /// </summary>
        public static int OVERHANG = 5;// how many tiles around the map that clouds exist

        // tile constants
        public const bool RenderWithClipShader = true;
        public const int NUM_CLOUD_TEXTURES = 3;
        public const int NUM_TILE_TEXTURES = 16;

        // z layering constants
        public const int NUM_Z_LAYERS = 3;


        //global sun constants
        public static Color SunColor = new Color(255, 255, 255, 128);
        public static bool EnableSunRendering = true;
        public static bool DoesSunHaveHeight = false;


        public static int SCREEN_WIDTH = 800;
        public static int SCREEN_HEIGHT = 600;

        // constants that determine the player (and therefore most everything else in this game)

        public static int PLAYER_WIDTH = 64;
        public static int PLAYER_HEIGHT = 128;

        // this is basically the max speed that he player moves.  All speeds are relative to this speed.  
        // seconds per screen
        public static float PLAYER_BASE_SPEED = (1.0f / 60.0f);
        
        // radius² of player ("how close can he get to a wall?")
        public static float PLAYER_RADIUS_SQUARED = 2.0f;           

        // how much should the player get to move in the direction the analog stick is pointing
        // sexy is 96
        public static float STICK_SPEED_MULTIPLIER = 96;

        // sexy is 48
        public static float KEY_SPEED_MULTIPLIER = 48;

        //depth of the sun - this is true relative to the player (which has z=0) and is useful
        public static float SUN_LAYER_Z = 4.0f;

        public static float CLOUD_LAYER_Z = 2.0f;

        // Maps
        public static string Map = @"Maps\ValvaDex";

        // this is just a memory of how fast the player is moving
        public static float PlayerSpeedMultipler = 1.0f;    

        /// <summary>
        /// Whether the player may manipulate time.
        /// </summary>
        public const bool EnableTimeScrubbing = true;

        /// <summary>
        /// How fast the bumpers can be manipulated to control time.
        /// </summary>
        public const float SHOULDER_SCRUB_SPEED = 5.0f;

        /// <summary>
        /// How far a trigger has to be depressed to manipulate time.
        /// </summary>
        public const float TRIGGER_SCRUB_THRESHOLD = 0.1f;

        /// <summary>
        /// How fast the triggers can be manipulated to control time.
        /// </summary>
        public const float TRIGGER_SCRUB_SPEED = 30f;
    }
}
