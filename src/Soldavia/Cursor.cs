/*
 * Draws a cursor sprite at the mouse position, but only outside the InGame state or once
 * Game1.isFinished is set. When Waiting is true, it draws an animated variant instead. Update
 * advances a counter that Draw reads to pick one of four 64-pixel frames. Both textures are loaded
 * in LoadContent, so Draw depends on that having run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Soldavia;
using Soldavia.Menus;

namespace Soldavia
{
    public class Cursor : DrawableGameComponent
    {
        private Texture2D cursor;
        private Texture2D cursor_wait;
        private bool waiting = false;
        /// <summary>
        /// The animation counter rises by 2 on each Update and wraps to 0 after passing 40.
        /// </summary>
        private int waitTime;

        public bool Waiting { get { return waiting; } set { waiting = value; } }

        public Cursor(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            cursor = Game.Content.Load<Texture2D>("Textures/Menus/cursor_hand");
            cursor_wait = Game.Content.Load<Texture2D>("Textures/Menus/cursor_hand_wait");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Trace: 38 becomes 40, which is kept; 40 becomes 42, which is over the limit, so it
            // resets to 0.
            waitTime += 2;
            if (waitTime > 40)
                waitTime = 0;

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The sprite cursor is shown in menus and after the game ends.
            if ((Game1.gameListener.StateOfGame != Game1.GameState.InGame) || Game1.isFinished)
            {
                SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;

                // SaveState restores the device render states when End is called, so 3D drawing
                // after this is not affected.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                if (!waiting)
                    spriteBatch.Draw(cursor, new Vector2(Mouse.GetState().X, Mouse.GetState().Y), Color.White);
                else
                {
                    // Dividing by 10 maps the counter to a frame. For example, 24 gives frame 2,
                    // and 40 gives 4, which the clamp turns into 3. Frames 0 to 2 each cover ten
                    // counter values, and frame 3 covers 30 to 40.
                    int frame = waitTime / 10;
                    if (frame > 3)
                        frame = 3;
                    if (frame < 0)
                        frame = 0;

                    // The source rectangle selects column frame*64 of a single-row strip, and the
                    // destination is a 64 by 64 square at the mouse position.
                    spriteBatch.Draw(cursor_wait, new Rectangle(Mouse.GetState().X, Mouse.GetState().Y, 64, 64), new Rectangle(frame*64, 0, 64, 64), Color.White);
                }

                spriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
