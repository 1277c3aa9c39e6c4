/*
 * Checks colour conversions, bitmap loading and keyboard-driven pad input in Utilities. The tests
 * share a GameFixture through the "Game" collection. Its Run executes work that needs the graphics
 * device, and SetKeys sets which keys read as held. Button and direction checks keep edge and
 * repeat state in a PadState passed by ref, so successive calls must reuse the same instance.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TalmeLix;
using Xunit;

namespace SunnyDay.Tests
{
    [Collection("Game")]
    public class UtilitiesTests
    {
        readonly GameFixture m_game;

        public UtilitiesTests(GameFixture game)
        {
            m_game = game;
            // Clears every held key so that no test sees keys a previous test left down.
            GameFixture.SetKeys();
        }

        [Fact]
        public void ColoursKeepTheirChannels()
        {
            Assert.Equal(new Color(255, 0, 0, 255), Utilities.Vec3ToColor(new Vector3(1, 0, 0)));
            // Channels clamp to 0–255: 1.2 and 3 both give 255, and -1 gives 0.
            Assert.Equal(new Color(255, 0, 255, 255), Utilities.Vec3ToColor(new Vector3(1.2f, -1, 3)));
            Assert.Equal(new Vector3(0, 0, 1), Utilities.ColorToVec3(Color.Blue));

            string file = Path.GetTempFileName() + ".png";
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, System.Drawing.Color.Red);
                bitmap.SetPixel(1, 0, System.Drawing.Color.FromArgb(128, 0, 0, 255));
                bitmap.Save(file);
            }
            Color[] pixels = new Color[2];
            // The texture is built and read inside Run because it needs Globals.Device.
            m_game.Run(() => Utilities.BitmapToTex2D(file, Globals.Device).GetData(pixels));
            Assert.Equal(new Color(255, 0, 0, 255), pixels[0]);
            // The half-transparent blue keeps alpha 128 and a full blue channel, so the texture
            // holds straight colour, not colour premultiplied by alpha.
            Assert.Equal(new Color(0, 0, 255, 128), pixels[1]);
        }

        [Fact]
        public void ButtonsFireOnceAPress()
        {
            Utilities.PadState state = new Utilities.PadState();
            state.Reset();
            bool a, b, x, y, start, back, lb, rb;
            // a key already held when the state is reset does not fire
            GameFixture.SetKeys(Keys.A, Keys.Enter);
            Utilities.CheckButtons(0, out a, out b, out x, out y, ref state);
            Utilities.CheckExtraButtons(0, out start, out back, out lb, out rb, ref state);
            Assert.False(a || start);

            // Releasing every key first lets the next press count as new.
            GameFixture.SetKeys();
            Utilities.CheckButtons(0, out a, out b, out x, out y, ref state);
            Utilities.CheckExtraButtons(0, out start, out back, out lb, out rb, ref state);
            GameFixture.SetKeys(Keys.B, Keys.Escape);
            Utilities.CheckButtons(0, out a, out b, out x, out y, ref state);
            Utilities.CheckExtraButtons(0, out start, out back, out lb, out rb, ref state);
            Assert.True(b && back);
            Assert.False(a || x || y || start || lb || rb);

            // Keys still held from the previous call fire nothing, so each press fires on one call
            // only.
            Utilities.CheckButtons(0, out a, out b, out x, out y, ref state);
            Utilities.CheckExtraButtons(0, out start, out back, out lb, out rb, ref state);
            Assert.False(b || back);
        }

        [Fact]
        public void DirectionsStepThenRepeat()
        {
            Utilities.PadState state = new Utilities.PadState();
            state.Reset();
            bool left, right, up, down;
            // Counts calls up to and including the one that reports right. It returns -1 if none
            // does within 99 calls.
            int CallsToNextRight()
            {
                for (int calls = 1; calls < 100; ++calls)
                {
                    Utilities.CheckDirections(0, out left, out right, out up, out down, ref state);
                    if (right)
                        return calls;
                }
                return -1;
            }

            GameFixture.SetKeys(Keys.Right);
            // A fresh press fires on its first call. Holding the key then repeats every 9 to 11
            // calls.
            Assert.Equal(1, CallsToNextRight());
            Assert.InRange(CallsToNextRight(), 9, 11);
            // Five held calls leave the repeat partway through its cycle.
            for (int idx = 0; idx < 5; ++idx)
                Utilities.CheckDirections(0, out left, out right, out up, out down, ref state);

            // a release drops the five calls' leftover, so the next repeat takes a whole cycle
            GameFixture.SetKeys();
            Utilities.CheckDirections(0, out left, out right, out up, out down, ref state);
            GameFixture.SetKeys(Keys.Right);
            Assert.Equal(1, CallsToNextRight());
            Assert.InRange(CallsToNextRight(), 9, 11);
            // Only right is ever reported, because no other direction key is held.
            Assert.False(left || up || down);
        }
    }
}
