/*
 * Draws a static inventory background texture at a movable screen position. LoadContent must run
 * before Draw, since Draw reads the texture's size. No input is handled.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Soldavia.HUD
{
    public class Inventory : DrawableGameComponent
    {
        Texture2D inven_back;

        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        public Inventory(Game game, Vector2 ScreenPosition)
            : base(game)
        {
            position = ScreenPosition;
        }
        protected override void LoadContent()
        {
            inven_back = Game.Content.Load<Texture2D>(@"HUD/inventory100500");
            base.LoadContent();

        }
        public override void Initialize()
        {
            base.Initialize();
        }
        public override void Draw(GameTime gameTime)
        {
            // The cast requires the hosting Game to be a Game1, which owns the shared SpriteBatch.
            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // The destination rectangle uses the texture's own width and height, so the image is
            // drawn unscaled with its top-left corner at Position truncated to whole pixels.
            spriteBatch.Draw(inven_back, new Rectangle((int)position.X, (int)position.Y, inven_back.Width, inven_back.Height), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
