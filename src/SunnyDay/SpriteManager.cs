/*
 * Keeps every animated world sprite, the player among them, in one static list and drives them
 * from the music's beat. LoadContent must run first, because it creates the list and the shared
 * sheet map, registers the sheets, puts the player on the view's path and hooks the soundtrack
 * events. Each Update turns game time and the current tempo into a beat count, advances each
 * sprite, centres the viewport on the player, then makes the player happy when out of cloud shadow
 * and copies that mood to sprites nearby. DrawSprites hands each sprite to the isometric view as a
 * draw call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Globalization;

namespace SunnyDay
{
    class SpriteManager
    {
        /// <summary>
        /// LoadContent creates this list, and every add, update and draw method reads it.
        /// </summary>
        static List<HappySprite> SpriteList = null;
        public static HappySprite Player = null;
        /// <summary>
        /// Two flipbooks, one for each mood, animated in step with the beat. The sprite follows a
        /// polyline when PathIdx is 0 or more, and otherwise moves only along world Y.
        /// </summary>
        public class HappySprite
        {
            /// <summary>
            /// LoadContent replaces this array with the view's player path. Update reads the point
            /// at PathIdx and the one after it, so the path needs one more point than PathPos
            /// reaches.
            /// </summary>
            public Vector2[] Path = new Vector2[1024];
            /// <summary>
            /// -1 means no path. Any value of 0 or more turns path following on, and Update then
            /// rewrites it from PathPos on every call.
            /// </summary>
            public int PathIdx = -1;

            public string HappySheetName = "";
            public string SadSheetName = "";
            /// <summary>
            /// All instances share this map. The constructor looks both names up here, so both
            /// sheets must be registered first or the lookup throws KeyNotFoundException.
            /// </summary>
            public static Dictionary<string, SpriteSheet> sheetMap;

            public Vector3 WorldPos;
            public Vector2 TileCenter;
            public float PathPos;
            public float TotalTime;

            /// <summary>
            /// Animation loops per beat; 0.5 makes one loop span two beats.
            /// </summary>
            public float BeatMultiplier = 1.0f;
            public bool Happy;
            public float Speed;

            public SpriteInstance happyInstance;
            public SpriteInstance sadInstance;

            public bool flip;

            public HappySprite(string happySheet, string sadSheet, Vector2 center, Vector3 worldPos, float beatMultiplier)
            {
                HappySheetName = happySheet;
                happyInstance = sheetMap[HappySheetName].CreateSprite();
                SadSheetName = sadSheet;
                sadInstance = sheetMap[SadSheetName].CreateSprite();

                WorldPos = worldPos;
                BeatMultiplier = beatMultiplier;
                TileCenter = center;
            }

            /// <summary>
            /// The animation phase is the fractional part of beat times BeatMultiplier. For
            /// example, beat 5.3 with multiplier 0.5 gives 2.65 % 1 = 0.65 of the loop.
            /// </summary>
            public void Update(GameTime time, double beat)
            {

                // Update the FLIPBOOKS!
                happyInstance.SetAnimationPosition((float)beat * BeatMultiplier % 1.0f);
                sadInstance.SetAnimationPosition((float)beat * BeatMultiplier % 1.0f);
                // For example, multiplier 1, Speed 0.01, 123 BPM and a 0.5 s frame advance PathPos
                // by 0.615 points, so a doubled tempo doubles the distance.
                PathPos += Globals.PlayerSpeedMultipler * Speed * currentBPM * (float)time.ElapsedGameTime.TotalSeconds;
                TotalTime += Globals.PlayerSpeedMultipler * (float)time.ElapsedGameTime.TotalSeconds;
                // Rewinding stops at the start of the path and of the song.
                PathPos = Math.Max(0.0f, PathPos);
                TotalTime = Math.Max(0.0f, TotalTime);


                if (PathIdx > -1)
                {
                    // The integer part of PathPos picks the segment and the fraction interpolates
                    // within it; for example, 3.25 sits a quarter of the way from point 3 to point
                    // 4.
                    PathIdx = (int)PathPos;
                    Vector3 newPos = Vector3.Zero;
                    newPos.X = (Path[PathIdx].X + (Path[PathIdx + 1].X - Path[PathIdx].X) * ((PathPos - PathIdx)));
                    newPos.Y = (Path[PathIdx].Y + (Path[PathIdx + 1].Y - Path[PathIdx].Y) * ((PathPos - PathIdx)));
                    // The sprite faces left only when this frame moved it to a smaller X. A frame
                    // with no change in X resets it to unflipped.
                    flip = false;
                    if (newPos.X < WorldPos.X)
                    {
                        flip = true;
                    }
                    WorldPos.X = newPos.X;
                    WorldPos.Y = newPos.Y;
                }
                else
                {
                    // Without a path, Y moves at the same rate PathPos would, and there is no
                    // lower clamp.
                    WorldPos.Y += Globals.PlayerSpeedMultipler * Speed * currentBPM * (float)time.ElapsedGameTime.TotalSeconds;
                }

            }

            /// <summary>
            /// A fresh draw call is built each frame from the flipbook that matches the mood,
            /// pivoted at TileCenter rather than the middle of the frame.
            /// </summary>
            public void Draw(GameTime time)
            {
                IsoDrawCall call;
                if (Happy)
                {
                    call = IsoDrawCall.Create(happyInstance, true, WorldPos);
                }
                else
                {
                    call = IsoDrawCall.Create(sadInstance, true, WorldPos);
                }
                call.m_Center = TileCenter;
                call.setFlipX(flip);
                Globals.Iso.InsertSprite(call);
            }

            /// <summary>
            /// The first use of a name creates its sheet, and each call adds one page, so
            /// registering a name twice gives that sheet two pages. RegisterSheetFromFile does the
            /// same from a file path.
            /// </summary>
            public static void RegisterSheet(string name, string content, int width, int height, float fps)
            {
                SpriteSheet sheet = null;
                if(!sheetMap.TryGetValue(name, out sheet))
                {
                    sheet = new SpriteSheet();
                    sheetMap.Add(name, sheet);
                }

                sheet.AddPage(content, width, height, fps);
            }

            public static void RegisterSheetFromFile(string name, string file, int width, int height, float fps)
            {
                SpriteSheet sheet = null;
                if (!sheetMap.TryGetValue(name, out sheet))
                {
                    sheet = new SpriteSheet();
                    sheetMap.Add(name, sheet);
                }
                sheet.AddPageFromFile(file, width, height, fps);
            }
        }

        /// <summary>
        /// Valid only after LoadContent has set Player.
        /// </summary>
        public static Vector3 GetPlayerPosition()
        {
            return Player.WorldPos;
        }

        /// <summary>
        /// Recreates the list and the map, so calling it again drops every sprite added before.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            SpriteList = new List<HappySprite>();
            HappySprite.sheetMap = new Dictionary<string, SpriteSheet>();

            HappySprite.RegisterSheetFromFile("player", "Content/Textures/TempBunnyHappy.png", 8, 1, 8.0f);
            HappySprite.RegisterSheetFromFile("sadplayer", "Content/Textures/TempBunnySad.png", 8, 1, 8.0f);

            HappySprite.RegisterSheet("sunflower", "happy_things/sunflower2_happy", 4, 1, 8.0f);
            HappySprite.RegisterSheet("sadsunflower", "happy_things/sunflower_sad", 1, 1, 8.0f);
            HappySprite.RegisterSheet("bush", "Tiles/bush_sprite", 1, 1, 8.0f);
            HappySprite.RegisterSheet("hill1", "Tiles/hill1_sprite", 1, 1, 8.0f);
            HappySprite.RegisterSheet("hill2", "Tiles/hill2_sprite", 1, 1, 8.0f);
            HappySprite.RegisterSheet("rock", "Tiles/rock_sprite", 1, 1, 8.0f);

            // Adding the Player
            
            Vector3 playerWorldPos = Vector3.Zero;
            Vector2 playerCenter = Vector2.Zero;

            playerWorldPos.X = 255.0f;
            playerWorldPos.Y = 0.0f;

            // The pivot is the horizontal middle, 16 pixels above the bottom of the frame; a 64 by
            // 64 frame gives (32, 48).
            playerCenter.X = HappySprite.sheetMap["player"].GetPage(0).GetRect(0).Width / 2.0f;
            playerCenter.Y = HappySprite.sheetMap["player"].GetPage(0).GetRect(0).Height - 16;

            Player = new HappySprite("player", "sadplayer", playerCenter, playerWorldPos, 0.5f);
            Player.Speed = Globals.PLAYER_BASE_SPEED;
            // PathIdx 0 switches on path following along the view's path.
            Player.Path = Globals.Iso.PlayerPath;
            Player.PathIdx = 0;
            SpriteList.Add(Player);

            RegisterSoundEvents();
        }

        public static void addFlower(Vector3 worldPos)
        {
            Vector2 flowerCenter = Vector2.Zero;
            flowerCenter.X = HappySprite.sheetMap["sunflower"].GetPage(0).GetRect(0).Width / 2.0f;
            flowerCenter.Y = HappySprite.sheetMap["sunflower"].GetPage(0).GetRect(0).Height / 2.0f;

            HappySprite flower = new HappySprite("sunflower", "sadsunflower", flowerCenter, worldPos, 1.0f);
            SpriteList.Add(flower);
        }

        /// <summary>
        /// One sheet name serves both moods, so the entity looks the same whether it is happy or
        /// sad.
        /// </summary>
        public static void addEntity(Vector3 worldPos, String ent)

        {

            Vector2 entityCenter = Vector2.Zero;

            entityCenter.X = HappySprite.sheetMap[ent].GetPage(0).GetRect(0).Width / 2.0f;

            entityCenter.Y = HappySprite.sheetMap[ent].GetPage(0).GetRect(0).Height / 2.0f;

            HappySprite entity = new HappySprite(ent, ent, entityCenter, worldPos, 1.0f);

            SpriteList.Add(entity);

        }
        /// <summary>
        /// lastTime holds the game time of the latest Update. A BPM event copies it into bpmTime so
        /// the beat count restarts from there.
        /// </summary>
        static private double lastTime = 0.0;
        static private double bpmTime = 0.0;
        static private float currentBPM = 123.0f;

        public static void Update(GameTime time)
        {
            // Beat calculation
            lastTime = time.TotalGameTime.TotalSeconds;
            // Beats since the last tempo change are seconds × BPM / 60; for example, 10 s at 123
            // BPM gives 20.5 beats.
            double beat = (time.TotalGameTime.TotalSeconds - bpmTime) * currentBPM / 60.0d;

            for (int idx = 0; idx < SpriteList.Count; ++idx)
            {
                SpriteList[idx].Update(time, beat);
            }

            // Subtracting half the viewport's size from the player's position, after this frame's
            // move, keeps the view centred on the player.
            Globals.Iso.SetViewPort(Player.WorldPos.X - Globals.Iso.GetViewportWidth() * 0.5f, Player.WorldPos.Y - Globals.Iso.GetViewportHeight() * 0.5f);

            // Overwrite Player Happiness with State Compute
            Player.Happy = !CloudManager.TestInShadow(Player.WorldPos);

            // Foreach Flower, Set Happiness
            for (int idx = 0; idx < SpriteList.Count; ++idx)
            {
                if (SpriteList[idx] == Player)
                {
                    continue;
                }
                float distSquared = (Player.WorldPos - SpriteList[idx].WorldPos).LengthSquared();
                // Squared distances avoid a square root. Only sprites strictly within the radius
                // take the player's mood, so the rest keep theirs; Happy starts false.
                if (distSquared < Globals.PLAYER_RADIUS_SQUARED)
                {
                    SpriteList[idx].Happy = Player.Happy;
                }
            }
        }

        /// <summary>
        /// Only the "sunflower" type adds a sprite; any other type adds nothing and returns null. x
        /// and y become world X and Y, with Z at 0.
        /// </summary>
        public static HappySprite AddHappyThing(string type, int x, int y)
        {
            HappySprite result = null;

            if (type == "sunflower")
            {

                Vector3 flowerPos = Vector3.Zero;
                Vector2 flowerCenter = Vector2.Zero;
                flowerPos.X = x;
                flowerPos.Y = y;
                flowerCenter.X = HappySprite.sheetMap["sunflower"].GetPage(0).GetRect(0).Width / 2.0f;
                flowerCenter.Y = HappySprite.sheetMap["sunflower"].GetPage(0).GetRect(0).Height / 2.0f;

                result = new HappySprite("sunflower", "sadsunflower", flowerCenter, flowerPos, 1.0f);


                SpriteList.Add(result);
            }

            return result;
        }

        public static void DrawSprites(GameTime time)
        {
            for (int idx = 0; idx < SpriteList.Count; ++idx)
            {
                SpriteList[idx].Draw(time);
            }
        }

        private static void RegisterSoundEvents()
        {
            // Normal and begin events share one handler, so a BPM marker is picked up either way.
            Globals.SoundTrack.onEvent += Sound_onEvent;
            Globals.SoundTrack.onBeginEvent += Sound_onEvent;
        }

        /// <summary>
        /// The tempo clock restarts at the last Update's time. The BPM attribute is parsed with the
        /// invariant culture, so "120.5" reads the same on any locale. A missing or unparsable
        /// value keeps the old tempo, even though bpmTime has still been reset.
        /// </summary>
        public static void Sound_onEvent(double timestamp, string eventName, Dictionary<string, string> attributes)
        {
            if (eventName == "BPM")
            {
                bpmTime = lastTime;
                try
                {
                    currentBPM = Convert.ToSingle(attributes["BPM"], CultureInfo.InvariantCulture);
                }
                catch { }
            }
        }
    }
}
