// Stand-in for Microsoft XNA Framework 3.1: keyboard and mouse, read from the game window's events.
using System;
using System.Collections.Generic;
using WF = System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        PrintScreen = 44, Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191, OemTilde = 192,
        OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, OemBackslash = 226
    }

    public enum ButtonState
    {
        Released = 0,
        Pressed = 1
    }

    public struct KeyboardState
    {
        readonly Keys[] keys;

        public KeyboardState(params Keys[] keys) { this.keys = keys; }

        public bool IsKeyDown(Keys key) => keys != null && Array.IndexOf(keys, key) >= 0;

        public bool IsKeyUp(Keys key) => !IsKeyDown(key);

        public Keys[] GetPressedKeys() => keys == null ? new Keys[0] : (Keys[])keys.Clone();
    }

    public static class Keyboard
    {
        static readonly List<Keys> down = new List<Keys>(), fresh = new List<Keys>(), released = new List<Keys>();

        public static KeyboardState GetState() => new KeyboardState(down.ToArray());

        internal static void Hook(WF.Form form)
        {
            form.KeyDown += (s, e) =>
            {
                Keys key = Map(e.KeyCode);
                released.Remove(key);
                if (!down.Contains(key)) { down.Add(key); fresh.Add(key); }
            };
            form.KeyUp += (s, e) =>
            {
                Keys key = Map(e.KeyCode);
                if (fresh.Contains(key)) released.Add(key); else down.Remove(key);
            };
            form.Deactivate += (s, e) => down.Clear();
            form.LostFocus += (s, e) => down.Clear();
        }

        // A key pressed and released between two updates stays down for one update, so a quick tap is seen.
        internal static void EndUpdate()
        {
            foreach (Keys key in released) down.Remove(key);
            released.Clear();
            fresh.Clear();
        }

        static Keys Map(WF.Keys key)
        {
            switch (key)
            {
                case WF.Keys.ShiftKey: return Keys.LeftShift;
                case WF.Keys.ControlKey: return Keys.LeftControl;
                case WF.Keys.Menu: return Keys.LeftAlt;
                default: return (Keys)(int)key;
            }
        }
    }

    public struct MouseState
    {
        internal MouseState(int x, int y, int scrollWheelValue, ButtonState left, ButtonState middle, ButtonState right)
        {
            X = x;
            Y = y;
            ScrollWheelValue = scrollWheelValue;
            LeftButton = left;
            MiddleButton = middle;
            RightButton = right;
        }

        public int X { get; }
        public int Y { get; }
        public int ScrollWheelValue { get; }
        public ButtonState LeftButton { get; }
        public ButtonState MiddleButton { get; }
        public ButtonState RightButton { get; }
    }

    public static class Mouse
    {
        static WF.Form window;
        static WF.MouseButtons buttons, fresh, released;
        static int wheel;

        public static MouseState GetState()
        {
            System.Drawing.Point p = WF.Cursor.Position;
            if (window != null) p = window.PointToClient(p);
            return new MouseState(p.X, p.Y, wheel, State(WF.MouseButtons.Left), State(WF.MouseButtons.Middle), State(WF.MouseButtons.Right));
        }

        public static void SetPosition(int x, int y)
        {
            System.Drawing.Point p = new System.Drawing.Point(x, y);
            WF.Cursor.Position = window != null ? window.PointToScreen(p) : p;
        }

        // A click pressed and released between two updates stays down for one update.
        internal static void EndUpdate()
        {
            buttons &= ~released;
            released = fresh = WF.MouseButtons.None;
        }

        static ButtonState State(WF.MouseButtons button) => (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;

        internal static void Hook(WF.Form form)
        {
            window = form;
            form.MouseDown += (s, e) => { buttons |= e.Button; fresh |= e.Button; released &= ~e.Button; };
            form.MouseUp += (s, e) =>
            {
                if ((fresh & e.Button) != 0) released |= e.Button; else buttons &= ~e.Button;
            };
            form.MouseWheel += (s, e) => wheel += e.Delta;
            form.Deactivate += (s, e) => buttons = WF.MouseButtons.None;
            form.LostFocus += (s, e) => buttons = WF.MouseButtons.None;
        }
    }
}
