using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace SunnyDay
{
    public class SpriteSheet
    {
        public class SpritePage
        {
            public Texture2D m_image;
            public int m_horizontalCellCount;
            public int m_verticalCellCount;
            public float m_fps;

            /// <summary>
            /// The pixel copies are shared by every page and are never removed. Each page keeps a
            /// full copy of its texture once it has been sampled.
            /// </summary>
            static Dictionary<SpritePage, Color[]> TextureCopies = new Dictionary<SpriteSheet.SpritePage, Color[]>();

            /// <summary>
            /// get the cell size in pixels
            /// </summary>
            public Rectangle CellSize
            {
                get
                {
                    // Integer division: pixels that do not fill a whole cell on the right or
                    // bottom edge are never shown. For example, a 100-pixel image with 3 columns
                    // gives 33-pixel cells.
                    return new Rectangle(0,0, m_image.Width / m_horizontalCellCount, m_image.Height / m_verticalCellCount);
                }
            }
            

            /// <summary>
            /// return the amount cells in this page
            /// </summary>
            public int TotalCellCount { get { return m_horizontalCellCount * m_verticalCellCount; } }

            /// <summary>
            /// get a rect by index.  May change later to alow non-rectangular sheets
            /// </summary>
            public Rectangle GetRect(int index)
            {
                Rectangle rect = CellSize;
                // Cells are numbered row by row; e.g. with 4 columns, index 6 is column 2, row 1.
                int xCell = index % m_horizontalCellCount;
                int yCell = index / m_horizontalCellCount;

                rect.X += xCell * rect.Width;
                rect.Y += yCell * rect.Height;

                return rect;
            }

            /// <summary>
            /// Get a color by index + coordinates in the cell
            /// </summary>
            public Color GetColor(int frameIndex, int x, int y)
            {
                Color[] textureData;

                // GetData reads the texture back from the GPU, which is costly. It is done once
                // for each page, on the first sample.
                if (!TextureCopies.TryGetValue(this, out textureData))
                {
                    textureData = new Color[m_image.Width * m_image.Height];

                    m_image.GetData<Color>(textureData);

                    TextureCopies.Add(this, textureData);
                }
                
                // apply offset
                Rectangle rect = GetRect(frameIndex);
                x += rect.Left;
                y += rect.Top;

                // Row-major index into the whole texture, so the offset of the cell must be added
                // first.
                return textureData[x + y * m_image.Width];
            }
        }

        protected float m_totalAnimationLength;

        /// <summary>
        /// Length in seconds of one complete cycle through all sprites.
        /// </summary>
        public float TotalAnimationLength
        {
            get
            {
                return m_totalAnimationLength;
            }
        }

        /// <summary>
        /// Get the page object from a page index
        /// </summary>
        public SpritePage GetPage(int index)
        {
            return m_pages[index];
        }

        protected List<SpritePage> m_pages = new List<SpritePage>();

        /// <summary>
        /// Get the count of pages in this model
        /// </summary>
        public int PageCount
        {
            get
            {
                return m_pages.Count;
            }
        }

        /// <summary>
        /// public constructor
        /// </summary>
        public SpriteSheet()
        {
        }

        /// <summary>
        /// Add a new page to the sprite
        /// </summary>
        /// <param name="name">The name of the image on disk</param>
        /// <param name="width">The amount of horizontal entries that the image contains</param>
        /// <param name="height">The amount of veritcal entries that the image contains</param>
        public void AddPage(string name, int width, int height, float fps)
        {
            SpritePage page = new SpritePage(); // create a page

            // fps is held to at least 1, which keeps 1/fps finite when SpriteInstance steps
            // through cells.
            page.m_fps = Math.Max(fps, 1.0f);
            page.m_image = Globals.Content.Load<Texture2D>(name); // load the image that it uses
            page.m_horizontalCellCount = width;
            page.m_verticalCellCount = height;
            // Each page adds its cells at its own (clamped) rate to the total length. For example,
            // a 4x2 page at 8 fps adds 1 s.
            m_totalAnimationLength += width * height / page.m_fps;
            m_pages.Add(page);    // add it to the sprite
        }

        /// <summary>
        /// Add a new page to the sprite (from bitmap data on disk - preferred over PNG)
        /// </summary>
        /// <param name="file">The name of the image on disk</param>
        /// <param name="width">The amount of horizontal entries that the image contains</param>
        /// <param name="height">The amount of veritcal entries that the image contains</param>
        public void AddPageFromFile(string file, int width, int height, float fps)
        {
            SpritePage page = new SpritePage(); // create a page

            page.m_fps = Math.Max(fps, 1.0f);
            page.m_image = TalmeLix.Utilities.BitmapToTex2D(file, Globals.Device); // load the image that it uses
            page.m_horizontalCellCount = width;
            page.m_verticalCellCount = height;
            m_totalAnimationLength += width * height / page.m_fps;
            m_pages.Add(page);    // add it to the sprite
        }

        /// <summary>
        /// Create an instance of this SpriteSheet
        /// </summary>
        public SpriteInstance CreateSprite()
        {
            return new SpriteInstance(this);
        }

        /// <summary>
        /// Draw one of my sub-images without scale or rotation
        /// </summary>
        public void DrawActualSize(Vector2 pos, float angle, Color color, SpriteInstance state)
        {
            // grab the corresponding sub-image
            Rectangle rect = m_pages[state.CurrentPage].GetRect(state.CurrentCell);

            // A zero origin puts the top-left of the cell at pos, and rotation turns around that
            // corner.
            Vector2 center = Vector2.Zero;
            Vector2 scale = Vector2.One;

            // Every call opens and closes its own batch. It must not be called while Globals.Batch
            // is already inside Begin/End.
            Globals.Batch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                transformMatrix: Matrix.Identity
                    );

            Globals.Batch.Draw(
                m_pages[state.CurrentPage].m_image,
                pos,
                rect,
                color,
                angle,
                center,
                scale,
                SpriteEffects.None,
                0);

            Globals.Batch.End();
        }


        /// <summary>
        /// normal draw overload
        /// </summary>
        public void Draw(Vector2 pos, float angle, float radius, SpriteInstance state, Color color, bool additive, float scale)
        {
            Draw(pos, angle, radius, state, color, additive, scale, Matrix.Identity);
        }


        /// <summary>
        /// Overloaded to accept an extra parameter.
        /// </summary>
        public void Draw(Vector2 pos, float angle, float radius, SpriteInstance state, Color color, bool additive, float scale, Matrix transformation)
        {
            Rectangle rect = m_pages[state.CurrentPage].GetRect(state.CurrentCell);
            Rectangle cell = m_pages[state.CurrentPage].CellSize;

            Vector2 center = new Vector2();
            // Uses the middle of the cell as the origin, so pos marks the centre of the sprite and
            // rotation turns around it.
            center.X = cell.Width / 2.0f;
            center.Y = cell.Height / 2.0f;

            Vector2 scale2 = new Vector2();
            // The diameter over the cell width gives a uniform scale; e.g. radius 16 on a 64-pixel
            // cell is 0.5. The scale argument then multiplies it further.
            scale2.X = (radius * 2.0f) / rect.Width;
            scale2.Y = scale2.X;

            Globals.Batch.Begin(
                SpriteSortMode.Deferred,
                additive ? BlendState.Additive : BlendState.AlphaBlend,
                transformMatrix: transformation
                    );

            Globals.Batch.Draw(
                m_pages[state.CurrentPage].m_image,
                pos,
                rect,
                color,
                angle,
                center,
                scale2 * scale,
                SpriteEffects.None,
                0);

            Globals.Batch.End();

        }
    }
}
