using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Soldavia
{
    /// <summary>
    /// Owns the menus and the shared message box: updates the visible menu, then shows the menu
    /// of the current game state, so a state change made during a frame takes effect on the next.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        public List<Menu> MenuList { get; } = new List<Menu>();

        /// <summary>
        /// The one message box. While it shows, the menus' buttons are inactive.
        /// </summary>
        public MsgBox MsgBox { get; }

        Game1.GameState shown;
        bool waitForRelease;

        public ScreenManager(Game game)
            : base(game)
        {
            MsgBox = new MsgBox(game, "", new List<string>(), MsgBox.Info);
            // Game1 calls Update and Draw itself, so the component loop must not run them again.
            Enabled = false;
            Visible = false;
        }

        public override void Initialize()
        {
            foreach (Menu menu in MenuList)
                menu.InitializeMenu();
            MsgBox.LoadMsgContent();
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // A screen that has just appeared waits until the mouse button that opened it is up,
            // so the same press does not also click a button of the new screen.
            if (Mouse.GetState().LeftButton == ButtonState.Released)
                waitForRelease = false;
            bool boxShown = MsgBox.Visible;
            if (!waitForRelease)
            {
                foreach (Menu menu in MenuList)
                {
                    menu.ButtonsActive = !boxShown;
                    if (menu.Visible)
                        menu.Update(gameTime);
                }
                if (boxShown)
                    MsgBox.Update(gameTime);
            }
            foreach (Menu menu in MenuList)
                menu.CheckIfEnabled();
            if (boxShown != MsgBox.Visible || shown != Game1.gameListener.StateOfGame)
                waitForRelease = true;
            shown = Game1.gameListener.StateOfGame;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (Menu menu in MenuList)
                if (menu.Visible)
                    menu.Draw(gameTime);
            MsgBox.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
