/*
 * Helpers for converting between Color and float vectors, for loading image files into textures
 * outside the content pipeline, and for polling input with edges. Each input check merges the
 * gamepads chosen by the player number with the keyboard. It keeps the last call's state in a
 * PadState that the caller owns and passes by ref on every call, so a press reports true only on
 * the call where it starts. CheckDirections also repeats a held direction: each call adds to a
 * fraction carried in PadState, and each whole unit fires one step.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TalmeLix
{
    public class Utilities
    {

        /// <summary>
        /// Packs the channels into ABGR order, alpha in the top byte and red in the lowest, as
        /// Color holds them. Each float is scaled by 255 and cast to byte, so inputs are expected
        /// in 0..1; the byte cast wraps rather than clamps values outside that range. For example,
        /// 1,0.5,0,1 packs to 0xFF0000FF + 0x7F00, which is 0xFF007FFF with red 255, green 127 and
        /// blue 0.
        /// </summary>
        public static void BuildColor(float red, float green, float blue, float alpha, ref Color dest)
        {
            dest.PackedValue = (uint)((uint)((byte)(blue * 255) << 16) +
                               ((byte)(green * 255) << 8) +
                                (byte)(red * 255) + ((((byte)(alpha * 255)) << 24)));
        }

        /// <summary>
        /// Creates a Vector3 based on the color so 255,0,0 is 1,0,0
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void ColorToVec3(Color input, ref Vector3 output)
        {
            // Alpha is dropped; for example, R 128 gives X of about 0.502.
            output.X = (float)input.R/255;
            output.Y = (float)input.G/255;
            output.Z = (float)input.B/255;
        }
        /// <summary>
        /// Creates a Vector3 based on the color so 255,0,0 is 1,0,0
        /// </summary>
        /// <param name="input"></param>
        public static Vector3 ColorToVec3(Color input)
        {
            Vector3 output = Vector3.One;
            ColorToVec3(input, ref output);
            return (output);
        }

        /// <summary>
        /// Creates a Color based on Vector3 so 1,0,0 is 255,0,0
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public static void Vec3ToColor(Vector3 input, ref Color output)
        {
            // Clamping to 0..1 keeps BuildColor's byte cast from wrapping, so 1.5 gives 255. Alpha
            // is passed as 1, so the result is always opaque.
            float inr = Math.Max(Math.Min(input.X, 1.0f), 0.0f);
            float ing = Math.Max(Math.Min(input.Y, 1.0f), 0.0f);
            float inb = Math.Max(Math.Min(input.Z, 1.0f), 0.0f);
            TalmeLix.Utilities.BuildColor(inr, ing, inb, 1.0f, ref output);
        }
        /// <summary>
        /// Creates a Color based on Vector3 so 1,0,0 is 255,0,0
        /// </summary>
        /// <param name="input"></param>
        public static Color Vec3ToColor(Vector3 input)
        {
            Color output = Color.White;
            Vec3ToColor(input, ref output);
            return (output);
        }

        /// <summary>
        /// Copies a file from disk pixel by pixel into a texture of the same size, which lets
        /// images outside the content pipeline be used. The Bitmap is disposed once it is read.
        /// GetPixel per pixel is slow, so this suits load time rather than per-frame use.
        /// </summary>
        public static Texture2D BitmapToTex2D(String fileName, GraphicsDevice device)
        {
            using System.Drawing.Bitmap btm = new System.Drawing.Bitmap(fileName, true);
            // One Color per pixel, in the row-by-row order that SetData fills a texture of the
            // bitmap's width and height.
            Color[] colors = new Color[btm.Height * btm.Width];

            int i, j;

            for (i = 0; i < btm.Height; ++i)
            {
                for (j = 0; j < btm.Width; ++j)
                {
                    System.Drawing.Color color = btm.GetPixel(j, i);
                    // Rows are stored one after another, so pixel (j, i) goes to index i * width +
                    // j. Channels are packed in ABGR order to match BuildColor.
                    colors[i * btm.Width + j].PackedValue = (uint)((color.B * 65536) |
                                                                   (color.G * 256) |
                                                                   (color.R) |
                                                                   (color.A << 24));
                }
            }
            Texture2D result = new Texture2D(device, btm.Width, btm.Height);
            result.SetData<Color>(colors);
            return result;
        }

        /// <summary>
        /// Per-player memory between input checks. The bools hold last call's held state, fX and fY
        /// hold the fractional cursor steps built up so far, and CursorSpeed is the amount added
        /// for each held call.
        /// </summary>
        public struct PadState
        {
            public bool A;
            public bool B;
            public bool X;
            public bool Y;
            public bool Start;
            public bool Back;
            public bool LB;
            public bool RB;
            public bool Left;
            public bool Right;
            public bool Up;
            public bool Down;
            public float fX;
            public float fY;
            public float CursorSpeed;

            /// <summary>
            /// Every button is marked as already held, so one that is down at reset fires only
            /// after it is released and pressed again. Directions start released, so a held
            /// direction fires at once; CursorSpeed 0.1 then gives about one repeated step per ten
            /// held calls.
            /// </summary>
            public void Reset()
            {
                A = true;
                B = true;
                X = true;
                Y = true;
                Start = true;
                Back = true;
                LB = true;
                RB = true;
                Left = false;
                Right = false;
                Up = false;
                Down = false;
                fX = 0.0f;
                fY = 0.0f;
                CursorSpeed = 0.1f;
            }
        };

        /// <summary>
        /// Player 1 to 4 reads that pad alone and 0 reads all four, skipping any that are not
        /// connected. The A, B, X and Y keys count for every player number. Each output is true
        /// only when the button is down now but was up in PreviousState; holding A for three calls
        /// yields true, false, false.
        /// </summary>
        public static void CheckButtons(int Player, out bool A, out bool B, out bool X, out bool Y,
            ref PadState PreviousState)
        {
            bool tA, tB, tX, tY;
            tA = tB = tX = tY = false;

            for (int i = 1; i < 5; i++)
            {
                if (Player == i || Player == 0)
                {
                    GamePadState State = GamePad.GetState(((PlayerIndex)(i - 1)));
                    if (State.IsConnected)
                    {
                        tA |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.A == ButtonState.Pressed;
                        tB |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.B == ButtonState.Pressed;
                        tX |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.X == ButtonState.Pressed;
                        tY |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.Y == ButtonState.Pressed;
                    }
                }
            }
            tA |= Keyboard.GetState().IsKeyDown(Keys.A);
            tB |= Keyboard.GetState().IsKeyDown(Keys.B);
            tX |= Keyboard.GetState().IsKeyDown(Keys.X);
            tY |= Keyboard.GetState().IsKeyDown(Keys.Y);

            A = tA && !PreviousState.A;
            B = tB && !PreviousState.B;
            X = tX && !PreviousState.X;
            Y = tY && !PreviousState.Y;

            // The raw held state is stored, not the edge result, which is what stops a held button
            // from firing again on the next call.
            PreviousState.A = tA;
            PreviousState.B = tB;
            PreviousState.X = tX;
            PreviousState.Y = tY;
        }

        /// <summary>
        /// Same scheme as CheckButtons, for Start, Back and the shoulder buttons, with Enter,
        /// Escape, left Control and right Control as the keyboard keys.
        /// </summary>
        public static void CheckExtraButtons(int player, out bool start, out bool back, out bool leftBumper, out bool rightBumper,
            ref PadState PreviousState)
        {
            bool tStart, tBack, tLB, tRB;
            tStart = tBack = tLB = tRB = false;

            for (int i = 1; i < 5; i++)
            {
                if (player == i || player == 0)
                {
                    GamePadState State = GamePad.GetState(((PlayerIndex)(i - 1)));
                    if (State.IsConnected)
                    {
                        tStart |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.Start == ButtonState.Pressed;
                        tBack |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.Back == ButtonState.Pressed;
                        tLB |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.LeftShoulder == ButtonState.Pressed;
                        tRB |= GamePad.GetState(((PlayerIndex)(i - 1))).Buttons.RightShoulder == ButtonState.Pressed;
                    }
                }
            }
            tStart |= Keyboard.GetState().IsKeyDown(Keys.Enter);
            tBack |= Keyboard.GetState().IsKeyDown(Keys.Escape);
            tLB |= Keyboard.GetState().IsKeyDown(Keys.LeftControl);
            tRB |= Keyboard.GetState().IsKeyDown(Keys.RightControl);

            start = tStart && !PreviousState.Start;
            back = tBack && !PreviousState.Back;
            leftBumper = tLB && !PreviousState.LB;
            rightBumper = tRB && !PreviousState.RB;

            PreviousState.Start = tStart;
            PreviousState.Back = tBack;
            PreviousState.LB = tLB;
            PreviousState.RB = tRB;
        }

        /// <summary>
        /// A fresh press sets that axis of rot to a full step of ±1, so it fires at once. While a
        /// direction is held, each call adds CursorSpeed, or the stick's deflection times
        /// CursorSpeed, to rot. Left and Up are negative; stick Y is inverted, so pushing the stick
        /// up gives negative Y.
        /// </summary>
        public static void CheckDirections(int Player, out bool Left, out bool Right, out bool Up, out bool Down,
            ref PadState PreviousState)
        {
            Vector2 rot = Vector2.Zero;

            for (int i = 1; i < 5; i++)
            {
                if (Player == i || Player == 0)
                {
                    GamePadState State = GamePad.GetState(((PlayerIndex)(i - 1)));
                    if (State.IsConnected)
                    {
                        // A stick past 0.1 or a pressed D-pad counts as fresh only if that
                        // direction was released on the last call. Left is tested before Right, so
                        // a fresh left wins.
                        if (!PreviousState.Left
                            && (GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.X < -0.1f
                                || GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Left == ButtonState.Pressed))
                        {
                            rot.X = -1.0f;
                        }
                        else if (!PreviousState.Right
                            && (GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.X > 0.1f
                                || GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Right == ButtonState.Pressed))
                        {
                            rot.X = 1.0f;
                        }
                        else
                        {
                            // On a held or neutral stick the step scales with deflection, so X 0.5
                            // at speed 0.1 adds 0.05. A held D-pad adds the full CursorSpeed.
                            rot.X += GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.X * PreviousState.CursorSpeed;
                            rot.X -= GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Left == ButtonState.Pressed ? PreviousState.CursorSpeed:0.0f;
                            rot.X += GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Right == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
                        }
                        if (!PreviousState.Up
                            && (GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.Y > 0.1f
                                || GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Up == ButtonState.Pressed))
                        {
                            rot.Y = -1.0f;
                        }
                        else if (!PreviousState.Down
                            && (GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.Y < -0.1f
                                || GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Down == ButtonState.Pressed))
                        {
                            rot.Y = 1.0f;
                        }
                        else
                        {
                            rot.Y -= GamePad.GetState(((PlayerIndex)(i - 1))).ThumbSticks.Left.Y * PreviousState.CursorSpeed;
                            rot.Y -= GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Up == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
                            rot.Y += GamePad.GetState(((PlayerIndex)(i - 1))).DPad.Down == ButtonState.Pressed ? PreviousState.CursorSpeed : 0.0f;
                        }
                    }
                }
            }
            // The arrow keys apply after the pads. A fresh press overwrites the axis with a full
            // step, and a held key adds CursorSpeed.
            if (Keyboard.GetState().IsKeyDown(Keys.Left)
                && !PreviousState.Left)
            {
                rot.X = -1.0f;
            } else if (Keyboard.GetState().IsKeyDown(Keys.Left))
            {
                rot.X -= PreviousState.CursorSpeed;
            }

            if (Keyboard.GetState().IsKeyDown(Keys.Right)
                && !PreviousState.Right)
            {
                rot.X = 1.0f;
            } else if (Keyboard.GetState().IsKeyDown(Keys.Right))
            {
                rot.X += PreviousState.CursorSpeed;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.Up)
                && !PreviousState.Up)
            {
                rot.Y = -1.0f;
            }
            else if (Keyboard.GetState().IsKeyDown(Keys.Up))
            {
                rot.Y -= PreviousState.CursorSpeed;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.Down)
                && !PreviousState.Down)
            {
                rot.Y = 1.0f;
            }
            else if (Keyboard.GetState().IsKeyDown(Keys.Down))
            {
                rot.Y += PreviousState.CursorSpeed;
            }

            // rot adds to the carried fraction. An axis with under 0.01 of input either way clears
            // its fraction, so releasing stops repeats at once and the next press starts from
            // zero.
            PreviousState.fX += rot.X;
            PreviousState.fY += rot.Y;
            if (rot.X < 0.01f && rot.X > -0.01f)
            {
                PreviousState.fX = 0.0f;
            }
            if (rot.Y < 0.01f && rot.Y > -0.01f)
            {
                PreviousState.fY = 0.0f;
            }

            Left = false;
            Right = false;
            Up = false;
            Down = false;

            // Each whole unit is removed and fires a step, and the remainder carries over; fX 1.05
            // fires Right and keeps 0.05. Several units in one call still give a single true.
            while (PreviousState.fX >= 1.0f)
            {
                Right = true;
                PreviousState.fX -= 1.0f;
            }
            while (PreviousState.fX <= -1.0f)
            {
                Left = true;
                PreviousState.fX += 1.0f;
            }
            while (PreviousState.fY <= -1.0f)
            {
                Up = true;
                PreviousState.fY += 1.0f;
            }
            while (PreviousState.fY >= 1.0f)
            {
                Down = true;
                PreviousState.fY -= 1.0f;
            }

            // Even a small movement counts as held. After a fresh press, later calls therefore
            // take the held branch and add CursorSpeed instead of another full step.
            PreviousState.Left = rot.X <= -0.01f;
            PreviousState.Right = rot.X >= 0.01f;
            PreviousState.Up = rot.Y <= -0.01f;
            PreviousState.Down = rot.Y >= 0.01f;
        }
    }
}
