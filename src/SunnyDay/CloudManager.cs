using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace SunnyDay
{
    /// <summary>
    /// The clouds that drift over the map, and the shadows that they cast on the ground.
    /// </summary>
    class CloudManager
    {
        /// <summary>
        /// A cloud's image and where it stands over the ground, in world units.
        /// </summary>
        public class Cloud
        {
            public SpriteInstance Instance;
            public Vector2 WorldPos;
        }

        public static List<Cloud> Clouds = null;

        // how many clouds stand over the map and its overhang
        const int NUM_CLOUDS = 8;
        // world units per second of song time that the clouds drift
        static Vector2 Wind = new Vector2(0.4f, 0.15f);

        /// <summary>
        /// Loads the cloud sheets and scatters the clouds over the map and its overhang. The map
        /// must already be read by Globals.Iso.Initialize.
        /// </summary>
        public static void LoadContent()
        {
            SpriteSheet[] sheets = new SpriteSheet[Globals.NUM_CLOUD_TEXTURES];
            for (int idx = 0; idx < Globals.NUM_CLOUD_TEXTURES; ++idx)
            {
                sheets[idx] = new SpriteSheet();
                sheets[idx].AddPage(@"Sky\cloud" + idx, 1, 1, 1.0f);
            }

            Clouds = new List<Cloud>();
            // a fixed seed, so the sky is the same every time the song plays
            Random random = new Random(0);
            for (int idx = 0; idx < NUM_CLOUDS; ++idx)
            {
                Cloud cloud = new Cloud();
                cloud.Instance = sheets[idx % Globals.NUM_CLOUD_TEXTURES].CreateSprite();
                cloud.WorldPos = Wrap(new Vector2((float)random.NextDouble() * Globals.Iso.MapWidth,
                                                  (float)random.NextDouble() * Globals.Iso.MapHeight));
                Clouds.Add(cloud);
            }
        }

        public static void UnloadContent()
        {
            Clouds = null;
        }

        /// <summary>
        /// Drifts the clouds with the song's time, so they hold and go back with it.
        /// </summary>
        public static void Update(GameTime time)
        {
            Vector2 step = Wind * Globals.PlayerSpeedMultipler * (float)time.ElapsedGameTime.TotalSeconds;
            foreach (Cloud cloud in Clouds)
            {
                cloud.WorldPos = Wrap(cloud.WorldPos + step);
            }
        }

        /// <summary>
        /// Keeps a place within the map and Globals.OVERHANG tiles beyond each edge, a cloud that
        /// leaves one side coming back on the other.
        /// </summary>
        static Vector2 Wrap(Vector2 pos)
        {
            float spanX = Globals.Iso.MapWidth + 2 * Globals.OVERHANG;
            float spanY = Globals.Iso.MapHeight + 2 * Globals.OVERHANG;
            pos.X = ((pos.X + Globals.OVERHANG) % spanX + spanX) % spanX - Globals.OVERHANG;
            pos.Y = ((pos.Y + Globals.OVERHANG) % spanY + spanY) % spanY - Globals.OVERHANG;
            return pos;
        }

        /// <summary>
        /// Inserts each cloud at its height and its shadow on the ground into the iso engine.
        /// </summary>
        public static void Draw(GameTime time)
        {
            foreach (Cloud cloud in Clouds)
            {
                IsoDrawCall call = IsoDrawCall.Create(cloud.Instance, false, new Vector3(cloud.WorldPos, Globals.CLOUD_LAYER_Z));
                call.m_DrawColor = Globals.CloudColor;
                Globals.Iso.InsertSprite(call);

                IsoDrawCall shadow = IsoDrawCall.Create(cloud.Instance, false, new Vector3(cloud.WorldPos, 0.0f));
                shadow.m_DrawColor = Globals.ShadowColor;
                Globals.Iso.InsertSprite(shadow);
            }
        }

        /// <summary>
        /// True where a cloud's shadow covers the ground under worldPos with its image's alpha
        /// above Globals.CloudAlphaThresholdForShadow.
        /// </summary>
        public static bool TestInShadow(Vector3 worldPos)
        {
            Vector2 ground = Globals.Iso.WorldToScreen(new Vector3(worldPos.X, worldPos.Y, 0.0f));
            foreach (Cloud cloud in Clouds)
            {
                // The shadow is the cloud's image centred on the ground under it, so the point's
                // offset from that centre, over the image's size, is where it lies in the image.
                Vector2 offset = ground - Globals.Iso.WorldToScreen(new Vector3(cloud.WorldPos, 0.0f));
                Rectangle cell = cloud.Instance.Sheet.GetPage(0).CellSize;
                float x = offset.X / cell.Width + 0.5f;
                float y = offset.Y / cell.Height + 0.5f;
                if (x >= 0.0f && x < 1.0f && y >= 0.0f && y < 1.0f
                    && cloud.Instance.GetSample(x, y).A > Globals.CloudAlphaThresholdForShadow)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
