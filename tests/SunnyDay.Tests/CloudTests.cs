/*
 * Checks, on the game thread, three things: that a cloud's shadow follows the opaque part of its
 * image, that the shadow makes the player and the flowers under it sad, and that clouds drift with
 * the song's time. The drift is still while Space holds time, goes back under R and goes forward
 * with no key held. Each test moves clouds in the static CloudManager.Clouds list or swaps in a
 * list of its own.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SunnyDay;
using Xunit;

namespace SunnyDay.Tests
{
    [Collection("Game")]
    public class CloudTests
    {
        readonly GameFixture m_game;

        public CloudTests(GameFixture game)
        {
            m_game = game;
            // The keyboard state is static, so any key a previous test left held is released.
            GameFixture.SetKeys();
        }

        /// <summary>
        /// Runs the check with only one cloud, the first one (256x128), over the given place.
        /// </summary>
        void WithOneCloud(Vector2 worldPos, Action check)
        {
            List<CloudManager.Cloud> saved = CloudManager.Clouds;
            try
            {
                // Only the list is swapped back afterwards; the first cloud keeps the place given
                // here.
                CloudManager.Cloud cloud = saved[0];
                cloud.WorldPos = worldPos;
                CloudManager.Clouds = new List<CloudManager.Cloud> { cloud };
                m_game.Run(check);
            }
            finally
            {
                CloudManager.Clouds = saved;
            }
        }

        [Fact]
        public void ShadowsFollowTheCloudsOpaquePart()
        {
            WithOneCloud(new Vector2(10, 10), () =>
            {
                Assert.True(CloudManager.TestInShadow(new Vector3(10, 10, 0)));
                // TestInShadow drops the height, so this tests the ground point (11,12). With the
                // 64-pixel tile that the numbers in the comment below imply, that is 32 pixels
                // left of the centre and 48 below it, inside the image.
                Assert.True(CloudManager.TestInShadow(new Vector3(11, 12, 3)));
                Assert.False(CloudManager.TestInShadow(new Vector3(30, 30, 0)));
                // 120 pixels left of and 56 above the shadow's centre: the image's transparent corner
                Assert.False(CloudManager.TestInShadow(new Vector3(10 - 3.625f, 10 + 0.125f, 0)));
            });
        }

        [Fact]
        public void ShadowMakesThePlayerAndNearbyFlowersSad()
        {
            // time held, so the player and the clouds stay put
            GameFixture.SetKeys(Keys.Space);
            // Space sets the multiplier to zero, and this one frame applies it before the player's
            // place is read.
            m_game.Frames(1);
            Vector3 player = SpriteManager.GetPlayerPosition();
            SpriteManager.HappySprite near = null, far = null;
            m_game.Run(() =>
            {
                near = SpriteManager.AddHappyThing("sunflower", (int)Math.Round(player.X), (int)Math.Round(player.Y));
                // With that tile, six tiles along x is 192 pixels right of the shadow's centre,
                // past half of the 256-pixel image.
                far = SpriteManager.AddHappyThing("sunflower", (int)player.X + 6, (int)player.Y);
                far.Happy = true;
            });

            WithOneCloud(new Vector2(player.X, player.Y), () => m_game.Game.RunOneFrame());
            Assert.False(SpriteManager.Player.Happy);
            Assert.False(near.Happy);
            Assert.True(far.Happy);

            // Twenty tiles each way is 1280 pixels across the screen from the player, so no shadow
            // covers the player or the near flower.
            WithOneCloud(new Vector2(player.X + 20, player.Y - 20), () => m_game.Game.RunOneFrame());
            Assert.True(SpriteManager.Player.Happy);
            Assert.True(near.Happy);
        }

        [Fact]
        public void CloudsDriftWithTime()
        {
            m_game.Run(() => CloudManager.Clouds[1].WorldPos = new Vector2(10, 8));
            GameFixture.SetKeys(Keys.Space);
            m_game.Frames(5);
            // A zero multiplier makes the wind's step zero.
            Assert.Equal(new Vector2(10, 8), CloudManager.Clouds[1].WorldPos);

            GameFixture.SetKeys(Keys.R);
            m_game.Frames(5);
            Assert.True(CloudManager.Clouds[1].WorldPos.X < 10);
            // Under R the multiplier is negative, so both wind components move the cloud back.
            Assert.True(CloudManager.Clouds[1].WorldPos.Y < 8);

            GameFixture.SetKeys();
            m_game.Frames(20);
            Assert.True(CloudManager.Clouds[1].WorldPos.X > 10);
        }
    }
}
