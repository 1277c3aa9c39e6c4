using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AnnotatedSound;

namespace SunnyDay
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        /// <summary>
        /// The clear colour shows the shadow test from the previous frame, because the test runs
        /// after drawing.
        /// </summary>
        bool wasShadowed = true;

        
        /// <summary>
        /// constructor sets up a few things
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Globals.SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = Globals.SCREEN_HEIGHT;
            Globals.Iso = new IsoEngine();
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// initializes the game
        /// </summary>
        protected override void Initialize()
        {
            // set up some top level utilities that get passed around a lot
            Globals.Device = GraphicsDevice;

            Globals.Iso.Initialize();

            base.Initialize();
        }

        /// <summary>
        /// Load content from disk
        /// </summary>
        protected override void LoadContent()
        {
            Globals.Batch = new SpriteBatch(GraphicsDevice);
            Globals.Content = Content;
            Globals.DebugFont = Content.Load<SpriteFont>(@"Fonts\DebugFont");

            //load the background tiles
            CloudManager.LoadContent();
            SoundManager.Initialize(Globals.SongFilename, Globals.SongLabelFilename);
            SpriteManager.LoadContent(Globals.Content);
            Globals.Iso.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            CloudManager.UnloadContent();
            Globals.Iso.UnloadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            GamePadState rawState = GamePad.GetState(PlayerIndex.One);

            // Allows the default game to exit on Xbox 360 and Windows
            if (rawState.Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // recalc the game pads
            GamePadState state = GamePad.GetState(PlayerIndex.One);

            // by default, the game is running
            float timeDirection = 1.0f;

            // but, if the user wants to pretend to pull this old record player backwards or forwards, this would be it.

            // set the depth of the tile based on the gamepad
            if (state.DPad.Up == ButtonState.Pressed)
                Globals.Iso.tileDepth = 64;
            else if (state.DPad.Down == ButtonState.Pressed)
                Globals.Iso.tileDepth = 16;
            else
                Globals.Iso.tileDepth = 32;

            // move around
            // void the effect
            if (state.Buttons.Start == ButtonState.Pressed)
            {
                // Start pauses and has priority over the bumpers and triggers.
                timeDirection = 0.0f;
            }
            else if (state.Buttons.LeftShoulder == ButtonState.Pressed)
                timeDirection = -Globals.SHOULDER_SCRUB_SPEED;
            else if (state.Buttons.RightShoulder == ButtonState.Pressed)
                timeDirection = Globals.SHOULDER_SCRUB_SPEED; // Right is faster naturally because the music goes this way
            else
            {

                if(state.Triggers.Left > Globals.TRIGGER_SCRUB_THRESHOLD)
                {
                    // Past the dead zone, travel is rescaled to 0..1 and then multiplied; e.g.
                    // with a 0.1 threshold and speed 30, a half-pressed trigger gives
                    // -(0.4/0.9)*30 ≈ -13.3.
                    timeDirection = -(state.Triggers.Left - Globals.TRIGGER_SCRUB_THRESHOLD) / (1 - Globals.TRIGGER_SCRUB_THRESHOLD) * Globals.TRIGGER_SCRUB_SPEED;
                }
                else if (state.Triggers.Right > Globals.TRIGGER_SCRUB_THRESHOLD)
                {
                    timeDirection = (state.Triggers.Right - Globals.TRIGGER_SCRUB_THRESHOLD) / (1 - Globals.TRIGGER_SCRUB_THRESHOLD) * Globals.TRIGGER_SCRUB_SPEED;
                }
            }


            // override if the keyboard has children to feed
            KeyboardState keyState = Keyboard.GetState();
            // Keyboard input is read after the gamepad, so any key held here overrides the pad's
            // choice.
            if (keyState.IsKeyDown(Keys.F))
                timeDirection = 2.0f;       // fast forward
            else if (keyState.IsKeyDown(Keys.R))
                timeDirection = -1.0f;      // rewind
            else if (keyState.IsKeyDown(Keys.Space))
                timeDirection = 0.0f;       // pause


            // - Set PlayerSpeedMultiple (for sun parallax effect) -
            Globals.PlayerSpeedMultipler = timeDirection;
            
            // - Skew the music -
            if (timeDirection != 1.0f)
            {
                // skew it 
                Globals.SoundTrack.ScrubToTime(SpriteManager.Player.TotalTime);
            }

            // Update the sprites
            SpriteManager.Update(gameTime);

            // update the tiles
            Globals.Iso.Update(gameTime);
            CloudManager.Update(gameTime);
            SoundManager.Update(gameTime);
            
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {            
            // clear the screen and default the bkg color
            GraphicsDevice.Clear(wasShadowed ? Color.Navy : Color.CornflowerBlue);

            // Draw the sprites (and apply transparency of them and the tiles based on their z order)
            SpriteManager.DrawSprites(gameTime);

            // draw the clouds
            CloudManager.Draw(gameTime);

            // Draw the isometric world.  Sun, then tiles, then temp stuff
            Globals.Iso.Draw(gameTime);

            HeadsUpDisplay.Draw(gameTime);

            // This is tested after drawing, so the result is used for the clear colour on the next
            // frame.
            wasShadowed = CloudManager.TestInShadow(SpriteManager.GetPlayerPosition());

            base.Draw(gameTime);
        }
    }
}
