/*
 * Base for screens tied to one Game1.GameState. CheckIfEnabled shows the menu only while the
 * global state equals its own. ButtonsActive, true by default, is the flag Button reads to decide
 * whether its owner accepts clicks. LoadMenuContent and InitializeMenu expose the protected
 * loading and initialization steps to outside callers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Soldavia
{
    public class Menu : DrawableGameComponent
    {
        Game1.GameState gs;
        bool btnAct = true;

        public bool ButtonsActive
        {
            get { return btnAct; }
            set { btnAct = value; }
        }

        public Menu(Game game, Game1.GameState gameState)
            : base(game)
        {

            gs = gameState;
        }

        public void LoadMenuContent()
        {
            LoadContent();
        }

        public void InitializeMenu()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Not called automatically; subclasses call it, as LoginMenu does at the start of each
        /// update.
        /// </summary>
        public void CheckIfEnabled()
        {
            if (Game1.gameListener.StateOfGame != gs)
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
