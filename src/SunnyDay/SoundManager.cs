using Microsoft.Xna.Framework;

namespace SunnyDay
{
    /// <summary>
    /// Holds the song: creates Globals.SoundTrack and updates it every frame so its events fire.
    /// </summary>
    class SoundManager
    {
        /// <summary>
        /// Loads the song and its label file and starts playing it (silent in SILENT_MODE).
        /// </summary>
        public static void Initialize(string songFile, string labelFile)
        {
            Globals.SoundTrack = new AnnotatedSound.AnnotatedSound(songFile, labelFile);
            Globals.SoundTrack.Play(Globals.SILENT_MODE);
        }

        /// <summary>
        /// Moves the song's event cursors on to its current position.
        /// </summary>
        public static void Update(GameTime time)
        {
            Globals.SoundTrack.Update();
        }
    }
}
