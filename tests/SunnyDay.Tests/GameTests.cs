/*
 * Drives the one shared Game1 through GameFixture and checks the game end to end. The song starts
 * and runs on, and the map loads its path and things. The player walks the path on the beat, and
 * BPM events set its speed. F, R and Space scale time and keep the song at the player's time. The
 * projection lifts only raised points, inserted draw calls are drawn nearest last, and the HUD
 * prints the song's time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SunnyDay;
using Xunit;

namespace SunnyDay.Tests
{
    [Collection("Game")]
    public class GameTests
    {
        readonly GameFixture m_game;

        public GameTests(GameFixture game)
        {
            m_game = game;
            GameFixture.SetKeys();
        }

        static GameTime Step(double seconds)
        {
            // Elapsed time is the given step, and total time runs 100 s ahead of it, so Step(0) is
            // an update in which no time passes.
            return new GameTime(TimeSpan.FromSeconds(100 + seconds), TimeSpan.FromSeconds(seconds));
        }

        static Color Pixel(Vector2 at)
        {
            Color[] data = new Color[1];
            Globals.Device.GetBackBufferData(new Rectangle((int)at.X, (int)at.Y, 1, 1), data, 0, 1);
            return data[0];
        }

        [Fact]
        public void StartPlaysTheSong()
        {
            m_game.Frames(1);
            uint before = Globals.SoundTrack.Position;
            m_game.Frames(10);
            // The channel's position runs on a Stopwatch, so ten frames of real time move it on.
            Assert.True(Globals.SoundTrack.Position > before);
            // The length comes from the MP3 that createSound reads with NLayer, in whole seconds.
            Assert.Equal(120, (int)Globals.SoundTrack.Duration.TotalSeconds);
        }

        [Fact]
        public void TheWorldIsTheMapAroundThePlayer()
        {
            m_game.Frames(1);
            Vector2 centre = Globals.Iso.WorldToScreen(SpriteManager.GetPlayerPosition());
            // The projection puts the viewport's centre at the screen's centre, so this holds only
            // while the viewport is centred on the player and the player stands at height 0.
            Assert.Equal(Globals.SCREEN_WIDTH / 2, centre.X, 3);
            Assert.Equal(Globals.SCREEN_HEIGHT / 2, centre.Y, 3);

            Vector2[] path = Globals.Iso.PlayerPath;
            Assert.Equal(new Vector2(3, 3), path[0]);
            for (int idx = 0; idx + 1 < path.Length; ++idx)
            {
                // Every step moves exactly one tile along one axis. Because PlayerPath repeats the
                // map's path, the steps across each seam also need its last point to neighbour its
                // first.
                Assert.Equal(1.0f, Math.Abs(path[idx + 1].X - path[idx].X) + Math.Abs(path[idx + 1].Y - path[idx].Y));
            }
            // Entry 44 is entry 44 mod the path's length, so this holds when that length divides
            // 44 or the path is back at (3,3) there.
            Assert.Equal(path[0], path[44]);

            // SpriteList is private and static, so it is read by reflection; these things come
            // from the map's lines through IsoEngine.LoadContent.
            var sprites = (List<SpriteManager.HappySprite>)typeof(SpriteManager).GetField("SpriteList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Contains(sprites, s => s.HappySheetName == "sunflower" && s.WorldPos == new Vector3(5, 4, 0));
            Assert.Contains(sprites, s => s.HappySheetName == "bush" && s.WorldPos == new Vector3(12, 4, 0));
            Assert.Contains(sprites, s => s.HappySheetName == "rock" && s.WorldPos == new Vector3(17, 5, 0));
        }

        [Fact]
        public void ThePlayerWalksThePathAndAnimatesOnTheBeat()
        {
            m_game.Run(() =>
            {
                SpriteManager.HappySprite walker = new SpriteManager.HappySprite("player", "sadplayer", Vector2.Zero, Vector3.Zero, 0.5f);
                walker.Path = Globals.Iso.PlayerPath;
                walker.PathIdx = 0;
                walker.Speed = Globals.PLAYER_BASE_SPEED;
                Globals.PlayerSpeedMultipler = 1.0f;
                // The tempo set by this event is shared by every sprite, which is why the test
                // sends 123 again at its end.
                SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "120" } });

                // 120 BPM at the base speed is two path entries a second
                walker.Update(Step(1.25), 0.6);
                // At the base speed one path entry is walked per beat: 120 BPM is 2 beats a
                // second, and 1.25 s gives 2.5 entries.
                Assert.Equal(2.5f, walker.PathPos, 3);
                Vector2 expected = Vector2.Lerp(walker.Path[2], walker.Path[3], 0.5f);
                Assert.Equal(expected.X, walker.WorldPos.X, 3);
                Assert.Equal(expected.Y, walker.WorldPos.Y, 3);
                // beat 0.6 at half speed is 0.3 of the 8-frame loop, inside frame 2
                Assert.Equal(2, walker.happyInstance.CurrentCell);
                Assert.Equal(2, walker.sadInstance.CurrentCell);
                // beat 2.3 starts the loop again: 0.15 of it is frame 1
                walker.Update(Step(0), 2.3);
                Assert.Equal(1, walker.happyInstance.CurrentCell);
                SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "123" } });
            });
        }

        [Fact]
        public void BpmEventsSetTheSpeed()
        {
            m_game.Run(() =>
            {
                Globals.PlayerSpeedMultipler = 1.0f;
                float Advance()
                {
                    float before = SpriteManager.Player.PathPos;
                    // Advance measures how far the game's own player goes along the path in a
                    // single one-second update.
                    SpriteManager.Update(Step(1.0));
                    return SpriteManager.Player.PathPos - before;
                }
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    // Under German culture the dot is not the decimal mark, so getting 60.5 shows
                    // the BPM value is read regardless of the current culture.
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "60.5" } });
                    Assert.Equal(60.5f * Globals.PLAYER_BASE_SPEED, Advance(), 4);
                    SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "60" } });
                    Assert.Equal(60 * Globals.PLAYER_BASE_SPEED, Advance(), 4);
                    SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "Other", "1" } });
                    Assert.Equal(60 * Globals.PLAYER_BASE_SPEED, Advance(), 4);
                    SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "240" } });
                    Assert.Equal(240 * Globals.PLAYER_BASE_SPEED, Advance(), 4);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                    // Restores the culture and the tempo even when an assertion has failed.
                    SpriteManager.Sound_onEvent(0, "BPM", new Dictionary<string, string> { { "BPM", "123" } });
                }
            });
        }

        [Theory]
        [InlineData(Keys.F, 2.0f)]
        [InlineData(Keys.R, -1.0f)]
        [InlineData(Keys.Space, 0.0f)]
        public void KeysRunTimeAndScrubTheSong(Keys key, float multiplier)
        {
            m_game.Run(() => { SpriteManager.Player.PathPos = 20; SpriteManager.Player.TotalTime = 10; });
            GameFixture.SetKeys(key);
            m_game.Frames(20);
            Assert.Equal(multiplier, Globals.PlayerSpeedMultipler);
            // The song's position must stay within 100 ms of the player's TotalTime, in
            // milliseconds, whichever way the key runs time.
            Assert.InRange(Globals.SoundTrack.Position, SpriteManager.Player.TotalTime * 1000 - 100, SpriteManager.Player.TotalTime * 1000 + 100);

            GameFixture.SetKeys();
            m_game.Frames(1);
            Assert.Equal(1.0f, Globals.PlayerSpeedMultipler);
        }

        [Fact]
        public void RewindingAtTheStartStaysAtTheStart()
        {
            // Sixty frames of rewind from 0.05 s in run past the start, where the player must hold
            // at path position 0 and the first path entry at height 0, and the song within its
            // first 100 ms.
            m_game.Run(() => { SpriteManager.Player.PathPos = 0.1f; SpriteManager.Player.TotalTime = 0.05f; });
            GameFixture.SetKeys(Keys.R);
            m_game.Frames(60);
            Assert.Equal(0.0f, SpriteManager.Player.PathPos);
            Assert.Equal(new Vector3(Globals.Iso.PlayerPath[0], 0), SpriteManager.GetPlayerPosition());
            Assert.InRange(Globals.SoundTrack.Position, 0u, 100u);
        }

        [Fact]
        public void TileDepthLiftsOnlyRaisedPoints()
        {
            Vector3 ground = new Vector3(5, 6, 0);
            Vector3 raised = new Vector3(5, 6, Globals.CLOUD_LAYER_Z);
            // Called from the test thread, this leaves tileDepth at 16;
            // InsertedCallsAreDrawnNearestLast sets 32 before it draws.
            Globals.Iso.tileDepth = 64;
            Vector2 groundHigh = Globals.Iso.WorldToScreen(ground), raisedHigh = Globals.Iso.WorldToScreen(raised);
            Globals.Iso.tileDepth = 16;
            Assert.Equal(groundHigh, Globals.Iso.WorldToScreen(ground));
            // The height term subtracts Z times tileDepth, so lowering it from 64 to 16 moves a
            // raised point (64 - 16) * Z pixels down and a ground point not at all.
            Assert.Equal(raisedHigh.Y + (64 - 16) * Globals.CLOUD_LAYER_Z, Globals.Iso.WorldToScreen(raised).Y);
        }

        [Fact]
        public void InsertedCallsAreDrawnNearestLast()
        {
            m_game.Run(() =>
            {
                Globals.Iso.tileDepth = 32;
                // the nearer call stands a tile further on and a unit higher, on the same pixel
                SpriteManager.HappySprite near = new SpriteManager.HappySprite("sunflower", "sadsunflower", Vector2.Zero, new Vector3(11, 11, 1), 1.0f);
                SpriteManager.HappySprite far = new SpriteManager.HappySprite("bush", "bush", Vector2.Zero, new Vector3(10, 10, 0), 1.0f);
                near.Happy = true;
                far.Happy = true;
                near.Draw(null);
                far.Draw(null);
                Globals.Device.Clear(Color.Black);
                // Iso.Draw sorts the inserted calls by x+y, 22 for near against 20 for far, so
                // near is drawn last; it then clears the list, leaving nothing for the next frame.
                Globals.Iso.Draw(null);
                Vector2 at = Globals.Iso.WorldToScreen(far.WorldPos) + new Vector2(4, 4);
                Assert.Equal(new Color(255, 215, 0), Pixel(at));
            });
        }

        [Fact]
        public void TheHudDrawsTheSongsTime()
        {
            m_game.Run(() =>
            {
                Globals.Device.Clear(Color.Black);
                HeadsUpDisplay.Draw(null);
                Color[] band = new Color[Globals.SCREEN_WIDTH * 20];
                // Rows 10 to 29 across the whole screen, where a reddish pixel of the time must
                // appear.
                Globals.Device.GetBackBufferData(new Rectangle(0, 10, Globals.SCREEN_WIDTH, 20), band, 0, band.Length);
                Assert.Contains(band, c => c.R > 128 && c.G < 64 && c.B < 64);
            });
        }

        [Fact]
        public void HudTimeCountsWholeMinutes()
        {
            // An hour shows as 60 minutes rather than wrapping. Minutes and seconds are padded to
            // two digits and milliseconds to three: 123045 ms is 2 min 3 s 45 ms.
            Assert.Equal("60:00.000", HeadsUpDisplay.TimeToString(TimeSpan.FromHours(1)));
            Assert.Equal("02:03.045", HeadsUpDisplay.TimeToString(TimeSpan.FromMilliseconds(123045)));
        }
    }
}
