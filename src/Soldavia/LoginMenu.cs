/*
 * Login screen: username and password boxes and two buttons drawn over a slowly turning skybox. OK
 * either sends an account check through Game1 when HasInternet is true, or goes straight to the
 * main menu offline. The other button always goes offline. The online path finishes later, when
 * Update sees Game1.CheckLogin and calls GoToNextMenu. Each way into the main menu sets the game
 * state, marks the player logged in, stores the name in cfg[0] and loads the savegame and skin,
 * logging any exception. The buttons are only created in LoadContent, so it must run before Update
 * or Draw.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;

namespace Soldavia
{
    public class LoginMenu : Menu
    {
        Texture2D soldaviaLogo;
        Texture2D logBack;
        
        Button OKbtn;

        /// <summary>
        /// Static, so all instances share it. While it is true, further OK presses send no new
        /// account check.
        /// </summary>
        public static bool requestSent;

        int ScrW, ScrH;
        Model skybox;

        Button playoff;

        /// <summary>
        /// Public fields behind the View and Projection properties; DrawModelNoLight reads them for
        /// every skybox mesh.
        /// </summary>
        public Matrix view = new Matrix();
        public Matrix proj = new Matrix();

        bool show = false;

        /// <summary>
        /// Skybox rotation in radians, advanced in Update and wrapped back to zero at two pi.
        /// </summary>
        float rot = 0;
        public bool ShowMenu
        {
            get { return show; }
            set { show = value; }
        }

        public Matrix View
        {
            get { return view; }
        }           

        public Matrix Projection
        {
            get { return proj; }
        }

        public float Rotation
        {
            get { return rot; }
            set { rot = value; }
        }

        TextBox username, password;

        public LoginMenu(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            ScrW = scrW;
            ScrH = scrH;

            // Integer division centers the boxes: on an 800 by 600 screen, username sits at (300,
            // 293) and password at (300, 357), 64 pixels lower.
            username = new TextBox(game, game.Content.Load<Texture2D>("Textures/Menus/tbTex"),
                new Vector2((ScrW - 200) / 2, (ScrH - 14) / 2), this, new Vector2(200,32));

            password = new TextBox(game, game.Content.Load<Texture2D>("Textures/Menus/tbTex"),
               new Vector2((ScrW - 200) / 2, (ScrH + 114) / 2), this, new Vector2(200, 32));
            password.IsPassword = true;
        }

        KeyboardState currKey;
        KeyboardState prevKey;

        protected override void LoadContent()
        {
            // Uses the local clock: hours 7 through 17 load the tropical skybox, and every other
            // hour loads the space one.
            int hour = DateTime.Now.Hour;
            if (hour < 18 && hour > 6)
                skybox = Game.Content.Load<Model>(
                    "Skyboxes/Tropical/Tropical"); //Skybox
            else
                skybox = Game.Content.Load<Model>(
                    "Skyboxes/Space/Space"); //Skybox

            soldaviaLogo = Game.Content.Load<Texture2D>("Textures/Menus/Soldavia_beta");
            logBack = Game.Content.Load<Texture2D>("Textures/Menus/LoginMenu/logBack");

            // The aspect ratio uses float division so that, for example, 800 by 600 gives 1.333
            // rather than the truncated 1. The camera sits 75 units along +Z looking at the
            // origin.
            proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45), (float)ScrW / ScrH, 0.1f, 10000);

            view = Matrix.CreateLookAt(
            Vector3.Backward * 75, Vector3.Zero, Vector3.Up);

            playoff = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/Menus/LoginMenu/playoff"),
                Vector2.Zero, this);

            // Placed 256 pixels from the left and 64 pixels above the bottom edge.
            playoff.Position = new Vector2(256, ScrH - 64);
            playoff.ButtonClicked += new EventHandler(playoff_ButtonClicked);

            // Assumes a 150-pixel-wide texture when centering: on 800 by 600 it lands at (325,
            // 400).
            OKbtn = new Button(Game,
                Game.Content.Load<Texture2D>("Textures/OKbtn"),
                new Vector2((ScrW - 150) / 2, (ScrH + 200) / 2), this);
            OKbtn.ButtonClicked += new EventHandler(OKbtn_ButtonClicked);

            base.LoadContent();

            // Pre-fills the username from cfg[0], which every login path writes back.
            username.Text = Game1.cfg[0];
        }

        void playoff_ButtonClicked(object sender, EventArgs e)
        {
            Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
            // Clearing HasInternet also makes any later OK press take the offline branch.
            Game1.HasInternet = false;

            Game1.Logged = true;
            Game1.cfg[0] = username.Text;

            Game1.LoadSavegame(username.Text);

            try
            {
                Savegame.LoadSkin(Game1.PlayerSave, out Game1.accNum,
                out Game1.chrEyes, out Game1.chrMouth, out Game1.chrClr);

                Debug.WriteLine("Offline mode");

                // Set only if LoadSkin did not throw; on failure the exception is logged and the
                // state change above still stands.
                Game1.RequestFace = true;
            }
            catch (Exception ex)
            {
                Program.log.Log("Error: " + ex.ToString());
            }
        }

        void OKbtn_ButtonClicked(object sender, EventArgs e)
        {
            // The online branch only sends the request; the move to the main menu happens later in
            // GoToNextMenu.
            if (Game1.HasInternet)
            {
                if (!requestSent)
                {
                    requestSent = true;
                    Game1.cursor.Waiting = true;
                    Game1.CheckAccount(username.Text, password.Text);
                }
            }
            else
            {
                Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                Game1.Logged = true;
                Game1.cfg[0] = username.Text;
                Game1.LoadSavegame(username.Text);

                try
                {
                    Savegame.LoadSkin(Game1.PlayerSave, out Game1.accNum,
                    out Game1.chrEyes, out Game1.chrMouth, out Game1.chrClr);

                    Debug.WriteLine(string.Format("Loaded: {0};{1};{2};{3}",
                        Game1.accNum, Game1.chrEyes, Game1.chrMouth, Game1.chrClr));

                    Game1.RequestFace = true;
                }
                catch (Exception ex)
                {
                    Program.log.Log("Error: " + ex.ToString());
                }
            }

            // Set on both branches after every OK press.
            Game1.DONT_UPDATE_INPUTMANAGER = true;
        }

        /// <summary>
        /// Runs on every visible Update for as long as Game1.CheckLogin stays true. It is the only
        /// path here that also copies the password into Game1.
        /// </summary>
        void GoToNextMenu()
        {
            if (Game1.CheckLogin)
            {
                Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                Game1.Logged = true;
                Game1.password = password.Text;
                Game1.cfg[0] = username.Text;
                Game1.LoadSavegame(username.Text);

                try
                {
                    Savegame.LoadSkin(Game1.PlayerSave, out Game1.accNum,
                    out Game1.chrEyes, out Game1.chrMouth, out Game1.chrClr);

                    Debug.WriteLine(string.Format("Loaded: {0};{1};{2};{3}",
                        Game1.accNum, Game1.chrEyes, Game1.chrMouth, Game1.chrClr));

                    Game1.RequestFace = true;
                }
                catch (Exception ex)
                {
                    Program.log.Log("Error: " + ex.ToString());
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                    // At 0.001 radians per update, one full turn takes about 6,284 updates.
                    rot += 0.001f;
                    if (rot >= MathHelper.TwoPi)
                    {
                        rot = 0;
                    }
                    // Syncs Visible with the current game state before the rest of the frame, so
                    // the Escape check and login completion run only while this menu's state is
                    // active.
                    CheckIfEnabled();

                    prevKey = currKey;
                    currKey = Keyboard.GetState();

                    // Exits on the frame Escape goes down, not on every frame it is held.
                    if (prevKey.IsKeyUp(Keys.Escape) && currKey.IsKeyDown(Keys.Escape))
                    {
                        Game.Exit();
                    }

                    if (Game1.CheckLogin)
                    {
                        GoToNextMenu();
                    }
            }

            // The child controls are updated by hand here, and only while ButtonsActive is set.
            // The Button controls also check that this menu is visible before raising events.
            if (ButtonsActive)
            {
                username.Update(gameTime);
                password.Update(gameTime);

                OKbtn.Update(gameTime);
                playoff.Update(gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {

                // The model is pushed to (0, -855, -200) and turned about Y by rot, so it spins
                // slowly behind the menu.
                DrawModelNoLight(skybox, Matrix.CreateScale(1.0f) *
                    Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(Vector3.Down * 855 + Vector3.Forward * 200)
                    );

                // Clearing only depth after the skybox keeps its image as the background while
                // stopping its depth values from hiding later draws.
                GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

                base.Draw(gameTime);

                SpriteBatch sb = ((Game1)Game).SpriteBatch;
                sb.Begin(SpriteBlendMode.AlphaBlend,
                    SpriteSortMode.Deferred, SaveStateMode.SaveState);

                // The logo is centered horizontally at y 100. The panel is centered assuming a 240
                // by 150 image.
                sb.Draw(soldaviaLogo, new Vector2((ScrW - soldaviaLogo.Width) / 2, 100), Color.White);
                sb.Draw(logBack, new Vector2((ScrW - 240) / 2, (ScrH - 150) / 2), Color.White);

                sb.End();

                // The text boxes and buttons are drawn after the sprite batch ends, because each
                // one draws on its own.
                username.Draw(gameTime);
                password.Draw(gameTime);

                OKbtn.Draw(gameTime);
                playoff.Draw(gameTime);
            }
        }

        protected virtual void RawByteClicked(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Every effect is cast to BasicEffect, so the model's meshes must use it. Lighting and
        /// vertex color are turned off so the texture shows unshaded. Each mesh is placed by its
        /// absolute bone transform and then the given world matrix.
        /// </summary>
        private void DrawModelNoLight(Model m_model, Matrix world)
        {
            // Look up the absolute bone transforms for this model.
            Matrix[] boneTransforms = new Matrix[m_model.Bones.Count];

            m_model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            // Draw the model. A model can have multiple meshes, so loop.
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                // This is where the mesh orientation is set, as well 
                // as our camera and projection.
                foreach (BasicEffect effect in mesh.Effects)
                {

                    effect.VertexColorEnabled = false;

                    effect.LightingEnabled = false;

                    effect.Projection = proj;
                    effect.View = view;
                    effect.World = boneTransforms[mesh.ParentBone.Index] * world;
                }

                // Draw the mesh, using the effects set above.
                mesh.Draw();
            }
        }
    }
}
