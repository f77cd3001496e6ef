/*
 * Draws a fixed HUD timer graphic: a background panel with a second texture laid over its right
 * side, both placed from a settable screen position. Textures are loaded in LoadContent, so Draw
 * relies on the component being added to the game and loaded first; Update adds nothing beyond the
 * base call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Soldavia.HUD
{
    public class OnscreenTimer : DrawableGameComponent
    {
        #region Declarations
        Texture2D timer, timerBack;
        Vector2 position;

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        #endregion

        #region Constructor and loadContent
        public OnscreenTimer(Game game, Vector2 ScreenPosition)
            : base(game)
        {
            this.position = ScreenPosition;
        }
        protected override void LoadContent()
        {
            timer = Game.Content.Load<Texture2D>(@"HUD/timer");
            timerBack = Game.Content.Load<Texture2D>(@"HUD/timerBack4");
            base.LoadContent();
        }
        public override void Initialize()
        {
            base.Initialize();
        }
        #endregion 

        #region Draw and Update

        public override void Draw(GameTime gameTime)
        {
            //for easier calling later
            SpriteBatch sprite = (Game as Game1).SpriteBatch;

            // SaveStateMode.SaveState restores the device render state at End, so this HUD pass
            // leaves states set by other drawing in place.
            sprite.Begin(SpriteBlendMode.AlphaBlend,
                     SpriteSortMode.Deferred,
                     SaveStateMode.SaveState);

            // The background is stretched to 256x128 pixels whatever the texture size; the timer
            // then goes 135 right and 1 down, so at position (10,20) it lands at (145,21) and,
            // being 128 wide, ends 7 pixels past the background's right edge.
            sprite.Draw(timerBack, new Rectangle((int)this.position.X, (int)this.position.Y, 256, 128), Color.White);

            //Counting
            sprite.Draw(timer, new Rectangle((int)this.position.X + 135, (int)this.position.Y + 1, 128, 128), Color.White);

            sprite.End();

            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime)
        {

            base.Update(gameTime);
        }

        #endregion


    }
}
