using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Soldavia
{
    /// <summary>
    /// Keyboard and mouse snapshots taken once per frame by Game1; a press edge is down in the
    /// latest snapshot and up in the one before.
    /// </summary>
    public static class InputManager
    {
        static KeyboardState currKey, prevKey;
        static MouseState currMouse, prevMouse;

        public static Point CurrentMousePosition
        {
            get { return new Point(currMouse.X, currMouse.Y); }
        }

        /// <summary>
        /// Takes no snapshot in a frame where Game1.DONT_UPDATE_INPUTMANAGER is set.
        /// </summary>
        public static void Update()
        {
            if (Game1.DONT_UPDATE_INPUTMANAGER)
                return;
            prevKey = currKey;
            currKey = Keyboard.GetState();
            prevMouse = currMouse;
            currMouse = Mouse.GetState();
        }

        public static bool IsKeyPressed(Keys key)
        {
            return currKey.IsKeyDown(key);
        }

        public static bool IsKeyTriggered(Keys key)
        {
            return currKey.IsKeyDown(key) && prevKey.IsKeyUp(key);
        }

        public static bool IsLeftMouseButtonClicked()
        {
            return currMouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;
        }

        public static bool IsRightMouseButtonClicked()
        {
            return currMouse.RightButton == ButtonState.Pressed && prevMouse.RightButton == ButtonState.Released;
        }
    }
}
