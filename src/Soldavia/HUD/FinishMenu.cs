/*
 * Draws an end-of-level panel over the game once its textures are loaded, and returns the game to
 * level selection through a back button. LoadContent loads the panel texture and builds the
 * button. Draw lays out text and a collected-item tally from static Game1 fields, and Update
 * forwards input to the button. Both do work only while Visible is set. Draw also moves the button
 * to a fixed offset from Position, so changing Position moves the whole panel.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Soldavia.HUD
{
    public class FinishMenu : DrawableGameComponent
    {
        Texture2D finishMenu;

        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        Button back;
        public FinishMenu(Game game, Vector2 ScreenPosition)
            : base(game)
        {
            position = ScreenPosition;
        }
        protected override void LoadContent()
        {
            finishMenu = Game.Content.Load<Texture2D>(@"HUD/finishMenu3");
            back = new Button(Game, Game.Content.Load<Texture2D>(@"HUD/back"), Vector2.Zero);
            // Clicking back only switches the global game state to Levels; hiding this panel is
            // left to whatever reacts to that state.
            back.ButtonClicked += new EventHandler(back_ButtonClicked);
            base.LoadContent();
        }

        void back_ButtonClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.Levels;
            
        }
        public override void Initialize()
        {
            base.Initialize();
        }
        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                // The button is placed again every frame, so it follows changes to Position.
                back.Position = position + new Vector2(230, 430);

                // The cast requires the hosting Game to be a Game1, which owns the shared
                // SpriteBatch.
                SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(finishMenu, new Vector2((int)position.X, (int)position.Y), Color.White);

                int itemCnt = Game1.bananaCnt + Game1.cherryCnt + Game1.orangeCnt;
                int itemMax = Game1.bananas.Count + Game1.cherrys.Count + Game1.oranges.Count;

                Game1.snapItc_32.MeasureString(Game1.zone+" - "+Game1.lvlNum);

                Game1.snapItc_32.DrawString(spriteBatch, Game1.zone + " - " + Game1.lvlNum, position + new Vector2(250, 150), Color.White);
                // The elapsed value is divided by 1000 and rounded to one decimal, e.g. 12345
                // prints as "in 12.3s".
                Game1.snapItc_32.DrawString(spriteBatch, "in "+Math.Round(Game1.elapsedTime/1000.0,1).ToString()+"s", position + new Vector2(250, 197), Color.White);
                // The tally turns red unless every banana, cherry and orange was collected, e.g. 5
                // of 6 is red.
                Game1.DrawNumber(spriteBatch, itemCnt, itemMax, new Vector2(position.X + 340, position.Y + 370), 0.7f, itemCnt == itemMax ? Color.White : Color.Red);
                spriteBatch.End();
                // The button is drawn after End because it draws through its own Draw call.
                back.Draw(gameTime);
            }
            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                back.Update(gameTime);
            }
            base.Update(gameTime);
        }
    }
}
