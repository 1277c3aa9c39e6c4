/*
 * Holds one sprite draw queued for the isometric view: the sprite instance, its world position,
 * size, pivot, tint, scale and per-axis flips. Create sizes the call from the first rectangle of
 * the sheet's first page and sets the pivot to the middle of that rectangle. Draw projects the
 * world position to the screen and passes each flip as a negative scale on that axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SunnyDay
{
    public class IsoDrawCall
    {
        public SpriteInstance m_Sprite;

        public bool m_IsSprite;

        public Vector3 m_WorldPos;
        public Vector2 m_Size;
        public Vector2 m_Center;
        public Color m_DrawColor;
        public float m_Scale;

        public static IsoDrawCall Create(SpriteInstance instance, bool isSprite, Vector3 worldPos)
        {
            IsoDrawCall result = new IsoDrawCall();
            result.m_Sprite = instance;
            result.m_IsSprite = isSprite;
            result.m_WorldPos = worldPos;
            // The sheet must have a page 0 with a rectangle 0, and only that first frame's size is
            // used for this call.
            result.m_Size = new Vector2(instance.Sheet.GetPage(0).GetRect(0).Width, instance.Sheet.GetPage(0).GetRect(0).Height);
            result.m_Center = result.m_Size * 0.5f;
            result.m_DrawColor = Color.White;
            result.m_Scale = 1.0f;
            return result;
        }

        public float flipX = 1.0f;
        public float flipY = 1.0f;

        public void setFlipX(bool flip)
        {
            if (flip)
            {
                flipX = -1.0f;
                return;
            } else
            {
                flipX = 1.0f;
            }
        }

        public void setFlipY(bool flip)
        {
            if (flip)
            {
                flipY = -1.0f;
                return;
            } else
            {
                flipY = 1.0f;
            }
        }

        public void Draw()
        {
            Vector2 screenPos = Globals.Iso.WorldToScreen(m_WorldPos);
            float rotate = 0.0f;

            // Each flip multiplies the scale on its axis; for example, scale 1 with flipX set
            // gives (-1, 1).
            m_Sprite.Draw(screenPos, m_Center, m_Size, rotate, m_DrawColor, new Vector2(m_Scale * flipX, m_Scale * flipY));
        }
    }
}
