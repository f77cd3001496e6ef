/*
 * A one-line text input drawn from one texture in three pieces: a left cap, one pixel column
 * stretched across the middle and a mirrored right cap, followed by a blinking cursor. A left
 * click sets focus when it lands on the box and clears it otherwise; while focused, new presses of
 * digits, letters, Space, Backspace and Enter edit Text. Input is read only while the component is
 * enabled, its owning Menu is visible and the game window is active. IsPassword draws one asterisk
 * per character instead of the text. The constructor calls LoadContent itself, so the cursor
 * texture and font exist before the first Draw.
 */
#region using

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Soldavia
{
    class TextBox : DrawableGameComponent
    {
        /// <summary>
        /// Typing appends after the current value, including this starting one, until a caller sets
        /// Text.
        /// </summary>
        private string text = "Text";
        public string Text
        {
            get { return text; }
            set { text = value; }
        }


        private Vector2 pos = Vector2.Zero;
        /// <summary>
        /// texSize is the texture's pixel size and boxSize the on-screen size; Draw scales by
        /// boxSize.Y / texSize.Y.
        /// </summary>
        private Vector2 texSize = Vector2.Zero;
        private Vector2 boxSize = Vector2.Zero;
        private Texture2D curs;
        private TextureFont snapItc;

        /// <summary>
        /// Counts 0 to 99 and wraps at 100; the cursor shows while it is 50 or less, 51 of every
        /// 100 updates.
        /// </summary>
        private int blink = 0;
        private bool password = false;
        public bool IsPassword
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Only these 36 keys, ten digits and 26 letters, produce characters; punctuation and
        /// numeric keypad keys add nothing.
        /// </summary>
        Keys[] keys = new Keys[]
        {
            Keys.D0, Keys.D1, Keys.D2, Keys.D3, Keys.D4,
            Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9,
            Keys.A, Keys.B, Keys.C, Keys.D, Keys.E, Keys.F,
            Keys.G, Keys.H, Keys.I, Keys.J, Keys.K, Keys.L,
            Keys.M, Keys.N, Keys.O, Keys.P, Keys.Q, Keys.R,
            Keys.S, Keys.T, Keys.U, Keys.V, Keys.W, Keys.X,
            Keys.Y, Keys.Z
        };

        KeyboardState currKey;
        KeyboardState prevKey;

        bool focus = false;

        public TextBox(Game game,
            Texture2D texture,
            Vector2 position,
            Menu owner,Vector2 size)
            : base(game)
        {
            pos = position;
            texSize.X = texture.Width;
            texSize.Y = texture.Height;
            btnTex = texture;
            btnOwner = owner;
            boxSize = size;
            LoadContent();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            curs = Game.Content.Load<Texture2D>("Textures/Menus/textCur");
            snapItc = new TextureFont(Game.Content, "snapitc");
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // Uniform scale taken from the height: a 32-pixel-high texture in a 24-high box gives
            // 0.75, so each cap is 0.75 times the texture width.
            float scale = boxSize.Y / texSize.Y;
            SpriteBatch sb = ((Game1)Game).SpriteBatch;
            sb.Begin(SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred,
                SaveStateMode.SaveState);

            sb.Draw(btnTex,
                new Rectangle((int)pos.X,
                    (int)pos.Y,
                    (int)(texSize.X * scale),
                    (int)(texSize.Y * scale)),
                Color.White);

            // The middle strip stretches the texture's last pixel column over the box width minus
            // both caps: a 100-wide box with 12-wide caps gives 76.
            sb.Draw(btnTex,
                new Rectangle((int)pos.X + (int)(texSize.X * scale),
                    (int)pos.Y,
                    (int)(boxSize.X -
                    2f * texSize.X * scale),
                    (int)(texSize.Y * scale)),
                new Rectangle((int)texSize.X - 1, 0, 1, (int)texSize.Y),
                Color.White);

            // The right cap is the whole texture flipped horizontally, placed so its right edge
            // meets the right edge of the box.
            sb.Draw(btnTex,
                new Rectangle((int)pos.X + (int)(boxSize.X - (texSize.X * scale)),
                    (int)pos.Y,
                    (int)(texSize.X * scale),
                    (int)(texSize.Y * scale)),
                new Rectangle(0, 0, (int)texSize.X, (int)texSize.Y),
                Color.White,
                MathHelper.ToRadians(0f),
                new Vector2(0, 0),
                SpriteEffects.FlipHorizontally,
                0);
            string asterisks = "";
            // Text starts 5 pixels right of and 3 pixels below the box corner; in password mode
            // the asterisk string has the same length as the text.
            if (!password)
            {
                snapItc.DrawString(sb, text,
                    new Vector2(pos.X + 5f, pos.Y + 3f), Color.White);
            }
            else
            {
                for (int i = 0; i < text.Length; i++)
                {
                    asterisks += "*";
                }
                snapItc.DrawString(sb, asterisks,
                    new Vector2(pos.X + 5f, pos.Y + 3f), Color.White);    
            }

            if (blink <= 50 && focus)
            {
                // The cursor x follows the measured width of what is drawn, so in password mode it
                // sits after the asterisks.
                sb.Draw(curs, new Vector2(pos.X + 5f + 
                    snapItc.MeasureString(password ? asterisks : text), pos.Y),
                    Color.White);
            }
            sb.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // Counts on every update, even without focus or while disabled.
            blink++;
            if (blink == 100)
            {
                blink = 0;
            }
            if (Enabled && btnOwner.Visible && Game.IsActive)
            {
                if (InputManager.IsLeftMouseButtonClicked())
                {
                    
                    // The mouse counts as a 10 by 10 rectangle from the pointer, so a click up to
                    // 9 pixels left of or above the box still focuses it; any click that misses
                    // clears focus.
                    Rectangle mouse = new Rectangle(
                        InputManager.CurrentMousePosition.X,
                        InputManager.CurrentMousePosition.Y, 10, 10);
                    Rectangle box = new Rectangle((int)pos.X, (int)pos.Y,
                        (int)boxSize.X, (int)boxSize.Y);

                    focus = mouse.Intersects(box);
                }
                CheckInput();
            }
            base.Update(gameTime);
        }

        private void CheckInput()
        {
            // Snapshots are taken on every enabled update, even without focus, so a key already
            // held when focus arrives is typed only after it is pressed again.
            prevKey = currKey;
            currKey = Keyboard.GetState();

            if (focus)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    if (prevKey.IsKeyUp(keys[i]) && currKey.IsKeyDown(keys[i]))
                    {
                        // Digit keys have enum names D0 to D9, so the checks below map them to the
                        // bare digit; letter names are single capitals.
                        string tmp = keys[i].ToString(); //Dziwi mnie to...
                        if (tmp.ToLower() == "d0") //Bo to powinien byc bug XNA
                        { //ja znalazlem rozwiazanie
                            tmp = "0";
                        }
                        if (tmp.ToLower() == "d1")
                        {
                            tmp = "1";
                        }
                        if (tmp.ToLower() == "d2")
                        {
                            tmp = "2";
                        }
                        if (tmp.ToLower() == "d3")
                        {
                            tmp = "3";
                        }
                        if (tmp.ToLower() == "d4")
                        {
                            tmp = "4";
                        }
                        if (tmp.ToLower() == "d5")
                        {
                            tmp = "5";
                        }
                        if (tmp.ToLower() == "d6")
                        {
                            tmp = "6";
                        }
                        if (tmp.ToLower() == "d7")
                        {
                            tmp = "7";
                        }
                        if (tmp.ToLower() == "d8")
                        {
                            tmp = "8";
                        }
                        if (tmp.ToLower() == "d9")
                        {
                            tmp = "9";
                        }
                        // With neither Shift key held the character is lowered, so letters are
                        // lowercase by default; digits are the same either way, and Shift gives no
                        // symbols.
                        if (!InputManager.IsKeyPressed(Keys.LeftShift) &&
                            !InputManager.IsKeyPressed(Keys.RightShift))
                        {
                            tmp = tmp.ToLower();
                        }
                        text += tmp;
                    }
                }

                if (prevKey.IsKeyUp(Keys.Space) && currKey.IsKeyDown(Keys.Space))
                {
                    text += " ";
                }

                if (prevKey.IsKeyUp(Keys.Back) && currKey.IsKeyDown(Keys.Back)
                    && text != "")
                {
                    // Removes the last character; the check above makes this do nothing on empty
                    // text.
                    text = text.Remove(text.Length - 1, 1);
                }

                if (prevKey.IsKeyUp(Keys.Enter) && currKey.IsKeyDown(Keys.Enter))
                {
                    // Enter only drops focus; the text stays as typed.
                    focus = false;
                }
            }
        }

        private Texture2D btnTex;
        public Texture2D Texture
        {
            get { return btnTex; }
            // Setting a new texture leaves texSize unchanged, so Draw keeps using the old size
            // until TextureSize is also set.
            set {
                btnTex = value; 
            }
        }

        /// <summary>
        /// Owning menu; Update reads input only while its Visible is true.
        /// </summary>
        private Menu btnOwner;

        public Vector2 Position
        {
            get { return pos; }
            set { pos = value; }
        }

        public Vector2 TextureSize
        {
            get { return texSize; }
            set { texSize = value; }
        }

        public Vector2 Size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }
    }
}
