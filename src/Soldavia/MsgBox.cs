/*
 * Shows a message box over a full-screen shadow texture, with a type icon, a caption, text lines
 * and an OK button. LoadMsgContent must run before Draw or Update, because both use the textures
 * and the OKbtn it creates. Show replaces the caption, lines and type and makes the box visible.
 * Update re-centres a 400 by 250 area on every frame and moves the button with it. Clicking OK
 * hides the box and sets Game1.DONT_UPDATE_INPUTMANAGER.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Soldavia
{
    public class MsgBox : Microsoft.Xna.Framework.DrawableGameComponent
    {
         #region Declarations
        /// <summary>
        /// These values select the icon that Draw places at offset (40,40); any other Type value
        /// draws no icon.
        /// </summary>
        public const int Nice = 0;
        public const int Error = 1;
        public const int Info = 2;
        public const int Warning = 3;

        private string Caption = "";
        private List<string> Text = new List<string>();
        private int Type;
        private Texture2D shadow, nice, error, info, warning, msgbox;
        private Vector2 position = Vector2.Zero;

        private Button OKbtn;
        #endregion

        /// <summary>
        /// The box starts hidden, and no textures are loaded here.
        /// </summary>
        public MsgBox(Game game, string caption, List<string> text, int type)
            : base(game)
        {
            Caption = caption;
            Text = text;
            Type = type;
            Visible = false;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Exposes the protected LoadContent to outside callers.
        /// </summary>
        public void LoadMsgContent()
        {
            LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // A hidden box draws nothing, including its OK button.
            if (!Visible) { base.Draw(gameTime); return; }
            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(shadow, new Rectangle(0, 0, Game1.scrW, Game1.scrH), Color.White);
            spriteBatch.Draw(msgbox, position, Color.White);
            switch (Type)
            {
                case Error:
                    spriteBatch.Draw(error, position + new Vector2(40, 40), Color.White);
                    break;
                case Info:
                    spriteBatch.Draw(info, position + new Vector2(40, 40), Color.White);
                    break;
                case Warning:
                    spriteBatch.Draw(warning, position + new Vector2(40, 40), Color.White);
                    break;
                case Nice:
                    spriteBatch.Draw(nice, position + new Vector2(40, 40), Color.White);
                    break;
            }
            // Text lines start at x offset 106 and are 24 pixels apart; for example, the third
            // line (i = 2) sits at y offset 88.
            int i = 0;
            Game1.snapItc.DrawString(spriteBatch, Caption, position + new Vector2(25, 16), Color.White);
            foreach (string s in Text)
            {
                Game1.snapItc.DrawString(spriteBatch, s, position + new Vector2(106, 40 + i * 24), Color.White);
                i++;
            }
            spriteBatch.End();

            // The button is drawn after End, outside this sprite batch.
            OKbtn.Draw(gameTime);
            base.Draw(gameTime);
        }

        public void Show(string caption, List<string> text, int type)
        {
            Caption = caption;
            Text = text;
            Type = type;
            Visible = true;
        }
        /// <summary>
        /// Wraps a single string as a one-line list.
        /// </summary>
        public void Show(string caption, string text, int type)
        {
            List<string> lines = new List<string>();
            lines.Add(text);
            Caption = caption;
            Text = lines;
            Type = type;
            Visible = true;

        }
        protected override void LoadContent()
        {
            nice = Game.Content.Load<Texture2D>("Textures/nice");
            info = Game.Content.Load<Texture2D>("Textures/info");
            error = Game.Content.Load<Texture2D>("Textures/error");
            warning = Game.Content.Load<Texture2D>("Textures/warning");
            msgbox = Game.Content.Load<Texture2D>("Textures/msgbox");
            // The initial placement uses the current position, which Update overwrites on every
            // frame.
            OKbtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/OKbtn"),
                new Vector2(position.X + 111, position.Y + 190));

            OKbtn.ButtonClicked += new System.EventHandler(OKbtn_ButtonClicked);
            shadow = Game.Content.Load<Texture2D>("consoleback");
            base.LoadContent();
        }

        void OKbtn_ButtonClicked(object sender, System.EventArgs e)
        {
            Visible = false;
            Game1.DONT_UPDATE_INPUTMANAGER = true;
        }

        public override void Update(GameTime gameTime)
        {
            // Integer division centres the box; for example, an 800 by 600 screen gives position
            // (200,175) and puts the button at (311,365).
            position = new Vector2(((Game1.scrW - 400) / 2), ((Game1.scrH - 250) / 2));
            OKbtn.Position = new Vector2(position.X + 111, position.Y + 190);
            OKbtn.Update(gameTime);
            base.Update(gameTime);
        }
    }
}
