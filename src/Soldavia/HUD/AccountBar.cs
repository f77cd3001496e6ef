using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Soldavia.HUD
{
    /// <summary>
    /// Player name and money in the top-right corner, drawn by Game1 on every screen while logged in.
    /// </summary>
    public class AccountBar : DrawableGameComponent
    {
        Texture2D accBack;
        Vector2 position;

        public AccountBar(Game game, Vector2 ScreenPosition)
            : base(game)
        {
            position = ScreenPosition;
            // Game1 draws the bar itself, so the component loop in game must not draw it again.
            Visible = false;
        }
        protected override void LoadContent()
        {
            accBack = Game.Content.Load<Texture2D>(@"HUD/accountBar");
            base.LoadContent();
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(accBack, position, Color.White);
            Game1.snapItc.DrawString(spriteBatch, Game1.cfg[0], position + new Vector2(20, 12), Color.White);
            Game1.snapItc.DrawString(spriteBatch, "Money: " + Game1.PlayerSave.money, position + new Vector2(290, 12), Color.Gold);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
