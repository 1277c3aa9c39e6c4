using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunnyDay
{
    public class SpriteInstance
    {
        //state for a particular instance of the model
        protected int m_pageIndex;
        protected int m_cellIndex;
        protected float m_timeAccumulator;
        protected SpriteSheet MySheet; // pointer to my sheet

        public void SetAnimationPosition(float t)
        {
            // Maps a 0..1 fraction onto the full cycle length; e.g. 0.5 with a 4 s cycle gives 2
            // s. Update(0) then walks the cells forward from the first one to match that time.
            m_timeAccumulator = t * Sheet.TotalAnimationLength;
            m_cellIndex = 0;
            Update(0.0f);
        }

        public void Update(float delta_t)
        {
            m_timeAccumulator += delta_t;

            // Cell n starts at n / fps seconds, so at 10 fps cell 3 is reached once more than 0.3
            // s has built up. Only forward steps are made; a smaller accumulator never moves the
            // cell back.
            while (m_timeAccumulator > (1.0f / MySheet.GetPage(m_pageIndex).m_fps) * (m_cellIndex + 1))
            {
                m_cellIndex++;

                if (m_cellIndex >= MySheet.GetPage(m_pageIndex).TotalCellCount)
                {
                    // Moving past the last cell of a page goes on to the next page, and after the
                    // last page back to page 0. The accumulator is cleared because each page
                    // counts its time from zero.
                    m_pageIndex = (m_pageIndex + 1) % MySheet.PageCount;
                    m_cellIndex = 0;
                    m_timeAccumulator = 0.0f;
                }
            }
        }

        public SpriteSheet Sheet
        {
            get
            {
                return MySheet;
            }
        }

        public int CurrentPage
        {
            get
            {
                return m_pageIndex;
            }
        }

        public int CurrentCell
        {
            get
            {
                return m_cellIndex;
            }
        }

        // simple forwarder
        public void Update(GameTime time)
        {
            this.Update((float)time.ElapsedGameTime.TotalSeconds);
        }


        // constructor
        public SpriteInstance(SpriteSheet sheet)
        {
            MySheet = sheet;
        }

        /// <summary>
        /// Just get a color from the current frame image
        /// </summary>
        public Color GetSample(float x, float y)
        {
            SpriteSheet.SpritePage page = MySheet.GetPage(m_pageIndex);
            Rectangle rect = page.GetRect(m_cellIndex);
            // x and y are fractions of the cell, 0..1; e.g. 0.5 on a 64-pixel-wide cell samples
            // column 32 of that cell. A value of 1.0 lands one pixel past the cell edge.
            return page.GetColor(m_cellIndex, (int)(x * rect.Width), (int)(y * rect.Height));
        }


        /// <summary>
        /// normal draw overload
        /// </summary>
        public void Draw(Vector2 pos, Vector2 center, Vector2 dims, float angle, Color color, float scale)
        {
            Draw(pos, center, dims, angle, color, new Vector2(scale, scale));
        }


        /// <summary>
        /// main draw call
        /// </summary>
        public void Draw(Vector2 pos, Vector2 center, Vector2 dims, float angle, Color color, Vector2 scale)
        {
            SpriteSheet.SpritePage page = Sheet.GetPage(m_pageIndex);
            Rectangle rect = page.GetRect(m_cellIndex);

            // make these special center points pixel based
            center.X = (float)Math.Floor(center.X);
            center.Y = (float)Math.Floor(center.Y);


            // see if it is reflecting or not 
            SpriteEffects effect = SpriteEffects.None;

            // A negative X scale asks for a mirrored sprite. SpriteBatch is given a flip effect
            // and a positive scale.
            if (scale.X < 0.0f)
            {
                effect = SpriteEffects.FlipHorizontally;
                scale.X *= -1.0f;
            }

            // Stretches the source cell to dims pixels before the extra scale is applied; e.g.
            // dims.X 64 over a 32-pixel cell gives 2.0.
            Vector2 scales = new Vector2(dims.X / rect.Width * scale.X,
                                         dims.Y / rect.Height * scale.Y);

            Globals.Batch.Draw(page.m_image, 
                               pos,
                               rect, 
                               color, 
                               angle,
                               center,
                               scales,
                               effect,
                               0);
        }
    }
}
