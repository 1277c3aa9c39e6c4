using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunnyDay
{
    /// <summary>
    /// Draws the tiled map isometrically around a viewport, with the sun over it and the sprites
    /// inserted each frame. World positions are in tiles: x and y on the ground, z as height.
    /// </summary>
    public class IsoEngine
    {
        /// <summary>
        /// How many pixels one unit of height lifts a point on screen.
        /// </summary>
        public int tileDepth = 32;

        /// <summary>
        /// The map's path, repeated to fill the array, so the player walks it for the whole song.
        /// </summary>
        public Vector2[] PlayerPath = new Vector2[1024];

        // tile indices by x and y, -1 where the map has no tile
        protected int[,] m_tiles;
        // the sunflowers and entities that the map places, by sheet name
        protected List<KeyValuePair<string, Vector2>> m_things = new List<KeyValuePair<string, Vector2>>();
        protected Texture2D[] m_tileTextures;
        protected SpriteSheet m_sunSheet;
        protected SpriteInstance m_sun;
        // the sun's place relative to the viewport's centre, which drifts with the song's time
        protected Vector2 m_sunOffset = new Vector2(-3.0f, 1.5f);
        protected Vector2 m_viewport;
        protected List<IsoDrawCall> m_drawCalls = new List<IsoDrawCall>();

        // tiles per second of song time that the sun drifts, across the screen to the right
        const float SUN_DRIFT_SPEED = 0.025f;

        public int MapWidth { get { return m_tiles.GetLength(0); } }
        public int MapHeight { get { return m_tiles.GetLength(1); } }

        /// <summary>
        /// Reads the map that Globals.Map names: rows of hex tile indices, then lines of a name
        /// and x,y places ("path" in order, "sunflower", or an entity's sheet name).
        /// </summary>
        public void Initialize()
        {
            // The map is read by path, so its backslash is turned as Content.Load would turn it.
            string file = Path.Combine("Content", Globals.Map.Replace('\\', Path.DirectorySeparatorChar));
            List<string> rows = new List<string>();
            List<Vector2> path = new List<Vector2>();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                if (parts.Length == 1)
                {
                    rows.Add(parts[0]);
                    continue;
                }
                for (int idx = 1; idx < parts.Length; ++idx)
                {
                    string[] xy = parts[idx].Split(',');
                    Vector2 pos = new Vector2(int.Parse(xy[0]), int.Parse(xy[1]));
                    if (parts[0] == "path")
                        path.Add(pos);
                    else
                        m_things.Add(new KeyValuePair<string, Vector2>(parts[0], pos));
                }
            }

            m_tiles = new int[rows[0].Length, rows.Count];
            for (int y = 0; y < rows.Count; ++y)
            {
                for (int x = 0; x < rows[y].Length; ++x)
                {
                    m_tiles[x, y] = rows[y][x] == '.' ? -1 : Convert.ToInt32(rows[y][x].ToString(), 16);
                }
            }

            for (int idx = 0; idx < PlayerPath.Length; ++idx)
            {
                PlayerPath[idx] = path[idx % path.Count];
            }
        }

        /// <summary>
        /// Loads the tiles and the sun, and places the map's sunflowers and entities. The
        /// SpriteManager's sheets must be registered first.
        /// </summary>
        public void LoadContent()
        {
            m_tileTextures = new Texture2D[Globals.NUM_TILE_TEXTURES];
            for (int idx = 0; idx < Globals.NUM_TILE_TEXTURES; ++idx)
            {
                m_tileTextures[idx] = Globals.Content.Load<Texture2D>(@"Tiles\tile" + idx);
            }
            m_sunSheet = new SpriteSheet();
            m_sunSheet.AddPage(@"Sky\sun", 1, 1, 1.0f);
            m_sun = m_sunSheet.CreateSprite();

            foreach (KeyValuePair<string, Vector2> thing in m_things)
            {
                if (thing.Key == "sunflower")
                    SpriteManager.AddHappyThing(thing.Key, (int)thing.Value.X, (int)thing.Value.Y);
                else
                    SpriteManager.addEntity(new Vector3(thing.Value, 0.0f), thing.Key);
            }
        }

        public void UnloadContent()
        {
            m_tileTextures = null;
            m_sunSheet = null;
            m_sun = null;
            m_drawCalls.Clear();
        }

        /// <summary>
        /// The sun's parallax: it drifts while time runs, holds with it and goes back on rewind.
        /// </summary>
        public void Update(GameTime time)
        {
            float step = SUN_DRIFT_SPEED * Globals.PlayerSpeedMultipler * (float)time.ElapsedGameTime.TotalSeconds;
            m_sunOffset += new Vector2(step, -step);
        }

        /// <summary>
        /// Draws the sun, then the tiles in view, then the calls inserted this frame, nearest last.
        /// </summary>
        public void Draw(GameTime time)
        {
            Vector2 centre = m_viewport + new Vector2(GetViewportWidth(), GetViewportHeight()) * 0.5f;
            if (Globals.EnableSunRendering)
            {
                Vector2 sunPos = WorldToScreen(new Vector3(centre + m_sunOffset, Globals.SUN_LAYER_Z));
                m_sunSheet.Draw(sunPos, 0.0f, m_sunSheet.GetPage(0).CellSize.Width * 0.5f, m_sun, Globals.SunColor, true, 1.0f);
            }

            Globals.Batch.Begin();
            int left = Math.Max(0, (int)m_viewport.X);
            int top = Math.Max(0, (int)m_viewport.Y);
            int right = Math.Min(MapWidth, (int)(m_viewport.X + GetViewportWidth()) + 1);
            int bottom = Math.Min(MapHeight, (int)(m_viewport.Y + GetViewportHeight()) + 1);
            for (int y = top; y < bottom; ++y)
            {
                for (int x = left; x < right; ++x)
                {
                    if (m_tiles[x, y] < 0)
                        continue;
                    Texture2D tile = m_tileTextures[m_tiles[x, y]];
                    Globals.Batch.Draw(tile, WorldToScreen(new Vector3(x, y, 0.0f)), null, Color.White, 0.0f,
                                       new Vector2(tile.Width * 0.5f, tile.Height * 0.5f), 1.0f, SpriteEffects.None, 0);
                }
            }

            // nearer calls, with a greater x+y and then a greater z, are drawn over farther ones
            foreach (IsoDrawCall call in m_drawCalls.OrderBy(c => c.m_WorldPos.X + c.m_WorldPos.Y).ThenBy(c => c.m_WorldPos.Z))
            {
                call.Draw();
            }
            Globals.Batch.End();
            m_drawCalls.Clear();
        }

        /// <summary>
        /// A 2:1 isometric projection: a tile is Globals.PLAYER_WIDTH pixels wide and half that
        /// high, the viewport's centre lands at the screen's centre, and height lifts a point by
        /// tileDepth pixels a unit.
        /// </summary>
        public Vector2 WorldToScreen(Vector3 worldPos)
        {
            float x = worldPos.X - (m_viewport.X + GetViewportWidth() * 0.5f);
            float y = worldPos.Y - (m_viewport.Y + GetViewportHeight() * 0.5f);
            return new Vector2(Globals.SCREEN_WIDTH * 0.5f + (x - y) * Globals.PLAYER_WIDTH * 0.5f,
                               Globals.SCREEN_HEIGHT * 0.5f + (x + y) * Globals.PLAYER_WIDTH * 0.25f - worldPos.Z * tileDepth);
        }

        public void InsertSprite(IsoDrawCall call)
        {
            m_drawCalls.Add(call);
        }

        /// <summary>
        /// Sets the viewport's top-left corner, in world units.
        /// </summary>
        public void SetViewPort(float x, float y)
        {
            m_viewport = new Vector2(x, y);
        }

        /// <summary>
        /// The viewport is the square of the world whose diamond covers the whole screen.
        /// </summary>
        public float GetViewportWidth()
        {
            return Globals.SCREEN_WIDTH / (Globals.PLAYER_WIDTH * 1.0f) + Globals.SCREEN_HEIGHT / (Globals.PLAYER_WIDTH * 0.5f);
        }

        public float GetViewportHeight()
        {
            return GetViewportWidth();
        }
    }
}
