/*
 * Main menu screen with the same rotating skybox and passing ship backdrop, plus a column of
 * buttons that grow toward the mouse and set the global game state when clicked. The constructor
 * creates the buttons, wires their click handlers and seeds a position table. ResizeButtons turns
 * the cursor's y into a scale per menu slot and restacks the slots from top to bottom. Update
 * feeds the mouse into ResizeButtons, copies the scales into button sizes and updates the buttons,
 * while Draw paints the backdrop, the buttons and the logo. LoadContent must run before Draw,
 * since it sets the skybox, ship and camera matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using GaldeNia;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Soldavia
{
    public class MainMenu : Menu
    {
        Texture2D soldaviaLogo, weather;
        TextureFont snapItc;
        Button advBtn, exitBtn, evralin, optBtn, credBtn, profile;
        int ScrW, ScrH;
        Model skybox;
        BasicModel dirijabl; //Здесь расположена вся логика по отрисовке корабля на экран
        public Matrix view, proj;
        public Matrix View { get { return view; } }
        public Matrix Projection { get { return proj; } }
        KeyboardState currKey, prevKey;
        /// <summary>
        /// Scale factor for each menu slot, from 0 to 1, written by ResizeButtons; Update applies
        /// slots 0 to 3 to adventure, options, profile and exit, in that order.
        /// </summary>
        float[] btnSizes = { 1f, 1f, 1f, 1f };

        /// <summary>
        /// Top-left position of each menu slot; ResizeButtons stacks each slot below the one before
        /// it.
        /// </summary>
        Vector2[] btnPos = { Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero };

        float rot;
        public float Rotation
        {
            get { return rot; }
            set { rot = value; }
        }
        public float disp = -1200f;
        public float Disp
        {
            get { return disp; }
            set { disp = value; }
        }

        public MainMenu(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            ScrW = scrW;
            ScrH = scrH;
            advBtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/adventure"), Vector2.Zero, this);
            advBtn.ButtonClicked += advBtnClicked;
            // x = (scrW - 512) / 2 centres a 512-pixel-wide button; with scrW 1280 that gives 384.
            advBtn.Position = new Vector2((scrW - 512) / 2, 250);

            optBtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/options"), Vector2.Zero, this);
            optBtn.ButtonClicked += optBtnClicked;
            optBtn.Position = new Vector2((scrW - 512) / 2, 380);

            credBtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/credits2"), Vector2.Zero, this);
            credBtn.ButtonClicked += credBtnClicked;
            // Anchored to the bottom-right corner using its own texture size.
            credBtn.Position = new Vector2((scrW - credBtn.Texture.Width), (scrH - credBtn.Texture.Height));

            exitBtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/exit"), Vector2.Zero, this);
            exitBtn.ButtonClicked += exitBtnClicked;
            exitBtn.Position = new Vector2((scrW - 512) / 2, 640);

            evralin = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/evralin"), Vector2.Zero, this);
            evralin.Position = new Vector2(0, ScrH - 256);
            evralin.ButtonClicked += EvraLinClicked;

            profile = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/profile"), new Vector2(scrW - 250, 350), this);
            profile.ButtonClicked += profile_ButtonClicked;

            // These seeded y values feed the distance test in the first ResizeButtons call; after
            // that call, every slot has been rewritten.
            btnPos[0] = advBtn.Position;
            btnPos[1] = optBtn.Position;
            btnPos[2] = exitBtn.Position;
        }

        void profile_ButtonClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.Profile;
        }

        protected override void LoadContent()
        {
            DateTime dt = DateTime.Now;
            int hour = dt.Hour;
            if (hour < 18 && hour > 6)
                skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical");
            else
                skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");
            soldaviaLogo = Game.Content.Load<Texture2D>("Textures/Menus/Soldavia_beta");
            snapItc = new TextureFont(Game.Content, "snapitc");
            weather = Game.Content.Load<Texture2D>("Textures/Menus/MainMenu/weather2");
            dirijabl = new BasicModel();
            dirijabl.LoadModel(Game.Content, "dirijabl");  //загрузка конкретной модели из папки с моделями
            dirijabl.MeasureModel();
            proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                (float)ScrW / (float)ScrH, 0.1f, 10000f);
            view = Matrix.CreateLookAt(Vector3.Backward * 75, Vector3.Zero, Vector3.Up);
            base.LoadContent();
        }
        protected virtual void EvraLinClicked(object sender, EventArgs e)
        {
            // Game.Exit only asks the game loop to stop, so the line after it still runs.
            Game.Exit();
            System.Diagnostics.Process.Start("openraw.exe"); //Переход на сайт
        }
        public override void Update(GameTime gameTime)
        {
            CheckIfEnabled();
            // Stops the music once on returning from Options to the main menu; setting musReq
            // makes the check fail on later frames while the flag stays true.
            if (Game1.gameListener.PreviousStateOfGame == Game1.GameState.Options && Game1.gameListener.StateOfGame == Game1.GameState.MainMenu && !Game1.musReq)
            {
                MediaPlayer.Stop();
                Game1.musReq = true;
            }
            if (Visible)
            {
                rot += 0.001f;
                if (rot >= MathHelper.TwoPi)
                    rot = 0;

                prevKey = currKey;
                currKey = Keyboard.GetState();

                // Escape on this screen exits the game outright.
                if (InputManager.IsKeyTriggered(Keys.Escape))
                    Game.Exit();

                MouseState ms = Mouse.GetState();
                // Resizing only when the cursor's y is positive keeps the last sizes while the
                // cursor is at or above the window's top edge.
                if (ms.Y > 0)
                    ResizeButtons(Mouse.GetState().Y);
                disp++;
                dirijabl.WorldMatrix = Matrix.CreateTranslation(Vector3.Backward * disp);
                if (disp > 1200f)
                    disp = -1200f;
                // Sizes are refreshed and the buttons' Update is called only while ButtonsActive
                // holds; otherwise the buttons keep their last size.
                if (ButtonsActive)
                {
                    // A scale of 1 gives the full 512x128 button; a scale of 0.5 gives 256x64.
                    advBtn.Size = new Vector2(512, 128) * btnSizes[0];
                    optBtn.Size = new Vector2(512, 128) * btnSizes[1];
                    profile.Size = new Vector2(512, 128) * btnSizes[2];
                    exitBtn.Size = new Vector2(512, 128) * btnSizes[3];

                    exitBtn.Update(gameTime);
                    optBtn.Update(gameTime);
                    advBtn.Update(gameTime);
                    credBtn.Update(gameTime);
                    evralin.Update(gameTime);
                    profile.Update(gameTime);
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            DrawModelNoLight(skybox, Matrix.CreateScale(1)
                * Matrix.CreateRotationY(rot)
                * Matrix.CreateTranslation(Vector3.Down * 855 + Vector3.Forward * 200));
            // Depth is cleared after the skybox so the skybox never hides the ship drawn next.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
            dirijabl.DrawBasic(view, proj, true);



            base.Draw(gameTime);
            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
            exitBtn.Draw(gameTime);
            advBtn.Draw(gameTime);
            optBtn.Draw(gameTime);
            credBtn.Draw(gameTime);
            evralin.Draw(gameTime);
            profile.Draw(gameTime);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            string hello = "Welcome, " + Game1.cfg[0] + "!";
            spriteBatch.Draw(soldaviaLogo, new Vector2((ScrW - soldaviaLogo.Width) / 2, 10), Color.White);

            spriteBatch.End();
        }
        public void ResizeButtons(int msY)
        {
            // Row index under the cursor, assuming 130-pixel rows that start at y 266; for
            // example, y 396 gives 1. It is only written to the window title.
            int index = (msY - 266) / 130;
            for (int a = 0; a < 4; a++)
            {
                // Distance is measured from the slot's vertical centre, 65 pixels below its top.
                int centreY = (int)btnPos[a].Y + 65;
                float distance = Math.Abs(centreY - msY);
                // Prevents division by zero when the cursor sits exactly on a centre; the size is
                // then capped to 1 anyway.
                if (distance == 0) distance = 1;
                // Buttons stay full size within 130 pixels of the centre and then shrink inversely
                // with distance: 260 pixels away gives 0.5, and 520 gives 0.25.
                float size = 130 / distance;
                if (size > 1) size = 1;
                btnSizes[a] = size;

                // Each later slot starts where the previous one ends, taking that slot's height as
                // 130 times its scale, and is re-centred horizontally for its own width. Example:
                // slot 0 at y 250 with scale 1 puts slot 1 at 380; with scale 0.5 it goes to 315.
                if (a > 0)
                    btnPos[a] = new Vector2((ScrW - 512 * btnSizes[a]) / 2, btnPos[a - 1].Y + btnSizes[a - 1] * 130);
            }
            // Slot 0 is pinned at y 250 after the loop, so the stack always starts there; this
            // matches the y the loop read for slot 0.
            btnPos[0] = new Vector2((ScrW - 512 * btnSizes[0]) / 2, 250);
            advBtn.Position = btnPos[0];
            optBtn.Position = btnPos[1];
            profile.Position = btnPos[2];
            exitBtn.Position = btnPos[3];
            Game.Window.Title = index + "";
        }

        protected virtual void exitBtnClicked(object sender, EventArgs e)
        {
            Game.Exit();
        }
        /// <summary>
        /// The options, adventure and credits handlers each only set the global game state to the
        /// matching screen.
        /// </summary>
        protected virtual void optBtnClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.Options;
        }
        protected virtual void advBtnClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.Levels;
        }
        protected virtual void credBtnClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.Credits;
        }

        /// <summary>
        /// Draws a model unlit, taking the camera from the view and proj fields; here it is used
        /// for the skybox.
        /// </summary>
        void DrawModelNoLight(Model m_model, Matrix world)
        {
            Matrix[] boneTransform = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(boneTransform);
            foreach (ModelMesh mesh in m_model.Meshes)  //Рисование 3д-модели...
            {
                foreach (BasicEffect effect in mesh.Effects)
                {  //...мешами и применение на них дефолтных базовых эффектов.
                    effect.VertexColorEnabled = false;
                    effect.LightingEnabled = false;
                    effect.Projection = proj;
                    effect.View = view;
                    effect.World = boneTransform[mesh.ParentBone.Index] * world;
                }
                mesh.Draw();
            }
        }
    }
}
