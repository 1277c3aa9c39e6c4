/*
 * Formats soundtrack time and draws text in red with the debug font, centred on a screen point.
 * Draw shows the current position over the total length at the top middle of the screen, and
 * DrawAnnotation first converts a world position to the screen through the shared isometric view.
 */
using System;
using Microsoft.Xna.Framework;

namespace SunnyDay
{
    class HeadsUpDisplay
    {
        public static string TimeToString(TimeSpan span)
        {
            // Minutes come from TotalMinutes, so a span over an hour keeps counting past 59; for
            // example, 75 s and 40 ms gives 01:15.040.
            return ((int)span.TotalMinutes).ToString("D2")
                 + ":" + span.Seconds.ToString("D2")
                 + "." + span.Milliseconds.ToString("D3");
        }

        public static void Draw(GameTime t)
        {
            string curTime = TimeToString(TimeSpan.FromMilliseconds(Globals.SoundTrack.Position));
            string duration = TimeToString(Globals.SoundTrack.Duration);
            DrawText(new Vector2(Globals.SCREEN_WIDTH * 0.5f, 20.0f), curTime + " / " + duration);
        }

        public static void DrawText(Vector2 screenPos, string text)
        {
            Globals.Batch.Begin();
            Vector2 textSize = Globals.DebugFont.MeasureString(text);
            // Shifting by half the measured size makes screenPos the middle of the text, not its
            // top-left corner.
            screenPos -= (textSize * 0.5f);
            Globals.Batch.DrawString(Globals.DebugFont, text, screenPos, Color.Red);
            Globals.Batch.End();
        }

        public static void DrawAnnotation(Vector3 worldPos, string text)
        {

            Vector2 screenPos = Globals.Iso.WorldToScreen(worldPos);
            DrawText(screenPos, text);
        }
    }
}
