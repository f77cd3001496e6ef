/*
 * Options screen that toggles five settings (music, bloom, particles, effects and shadows) on
 * static flags of Game1, saving the config after each toggle. LoadContent must run before Update
 * or Draw, because it creates the buttons, the yes/no indicator textures, a skybox chosen by the
 * local hour, the airship model and the camera matrices. While the screen is visible, Update moves
 * the airship along one axis in a loop, forwards Escape to the main menu, and updates each button.
 * Draw layers the skybox, then the model, then the indicator sprites beside each button row, then
 * the buttons.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;

#region Application Specific Namespaces


#endregion

namespace Soldavia.Menus
{
    class OptionsMenu : Menu
    {
        /// <summary>
        /// Screen size in pixels, used for the projection's aspect ratio and to place the
        /// indicators 256 pixels from the right edge.
        /// </summary>
        private int ScrW;
        private int ScrH;

        //Skybox model
        private Model skybox;

        //Show-off model -- dirijábľ
        private GaldeNia.BasicModel dirijabl;

        #region Menu Texture

        private Button Music;
        private Button bloom;
        private Button Part;
        private Button Shad;
        private Button Eff;

        //Variuos other textures
        private Texture2D enabled, disabled;

        #endregion

        #region Matrices

        //basic view and projection matrix
        public Matrix view, proj;

        public Matrix View
        {
            get { return this.view; }
        }

        public Matrix Projection
        {
            get { return this.proj; }
        }

        private float rot;

        public float Rotation
        {
            get { return this.rot; }
            set { this.rot = value; }
        }

        /// <summary>
        /// Airship offset along Vector3.Backward. It advances one unit per visible Update and wraps
        /// from past 1200 back to -1200.
        /// </summary>
        public float disp = -1200;

        public float Disp
        {
            get { return this.disp; }
            set { this.disp = value; }
        }

        #endregion

        public OptionsMenu(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            this.ScrW = scrW;
            this.ScrH = scrH;
        }

        protected override void LoadContent()
        {
            #region Textures

            DateTime now = DateTime.Now;
            int hour = now.Hour;
            // Hours 7 to 17 inclusive get the tropical skybox, and every other hour gets space.
            // For example, hour 6 gives space, 7 gives tropical and 18 gives space.
            if (hour < 18 && hour > 6)
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical");
            }
            else
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");
            }

            // Rows are spaced 90 pixels apart, starting at y = 90. Draw places each indicator at
            // the same y, so the two sets of values must change together.
            Music = new Button(Game, Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/music"), new Vector2(10, 90), this);
            bloom = new Button(Game, Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/bloom"), new Vector2(10, 180), this);
            Part = new Button(Game, Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/particles"), new Vector2(10, 270), this);
            Eff = new Button(Game, Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/effects"), new Vector2(10, 360), this);
            Shad = new Button(Game, Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/shadows"), new Vector2(10, 450), this);

            enabled = Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/yes");
            disabled = Game.Content.Load<Texture2D>("Textures/Menus/OptMenu/no");

            #endregion

            #region Model Loading

            dirijabl = new GaldeNia.BasicModel();
            dirijabl.LoadModel(Game.Content, "dirijabl");
            dirijabl.MeasureModel();

            #endregion

            #region Matrices Setup

            // A 45-degree field of view with the aspect ratio taken as float division, and a
            // camera 75 units along Backward looking at the origin.
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), (float)ScrW / ScrH, 0.1f, 10000f);
            view = Matrix.CreateLookAt(Vector3.Backward * 75, Vector3.Zero, Vector3.Up);

            #endregion

            // Each handler flips one Game1 flag and saves, so one click maps to exactly one toggle
            // and one save.
            Music.ButtonClicked += MusicClicked;
            bloom.ButtonClicked += BloomClicked;
            Part.ButtonClicked += PartClicked;
            Eff.ButtonClicked += EffClicked;
            Shad.ButtonClicked += ShadClicked;

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                disp++;
                // The world matrix is set before the wrap check, so the frame at 1201 still draws
                // there and the next frame starts at -1199.
                dirijabl.WorldMatrix = Matrix.CreateTranslation(Vector3.Backward * disp);
                if (disp > 1200) { disp = -1200; }

                if (InputManager.IsKeyTriggered(Keys.Escape))
                {
                    Debug.WriteLine("OptionsMenu catched Escape");
                    // The screen only sets the requested state on Game1.gameListener. Any switch
                    // of screens follows from that listener.
                    Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                }

                Music.Update(gameTime);
                bloom.Update(gameTime);
                Part.Update(gameTime);
                Eff.Update(gameTime);
                Shad.Update(gameTime);
            }
            // The base update runs whether or not the menu is visible. Only the menu's own logic
            // is skipped when it is hidden.
            base.Update(gameTime);
        }

        protected virtual void FacepalmClicked(object sender, EventArgs e)
        {
            Game1.multi = !Game1.multi;
            Game1.SaveConfig();
        }

        protected virtual void CloudsClicked(object sender, EventArgs e)
        {
            Game1.clou = !Game1.clou;
            Game1.SaveConfig();
        }

        protected virtual void MusicClicked(object sender, EventArgs e)
        {
            Game1.mus = !Game1.mus;
            // Turning music off also clears Game1.musReq. Turning it back on leaves musReq as it
            // was.
            if (!Game1.mus)
            {
                Game1.musReq = false;
            }
            Game1.SaveConfig();
        }

        protected virtual void BloomClicked(object sender, EventArgs e)
        {
            Game1.bloooom = !Game1.bloooom;
            Game1.SaveConfig();
        }

        protected virtual void PartClicked(object sender, EventArgs e)
        {
            Game1.part = !Game1.part;
            Game1.SaveConfig();
        }

        protected virtual void EffClicked(object sender, EventArgs e)
        {
            Game1.eff = !Game1.eff;
            Game1.SaveConfig();
        }

        protected virtual void ShadClicked(object sender, EventArgs e)
        {
            Game1.shad = !Game1.shad;
            Game1.SaveConfig();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = (Game as Game1).SpriteBatch;
            // The skybox turns by rot, which only changes through the Rotation setter, and sits
            // 855 units down and 200 forward.
            DrawModelNoLight(skybox, Matrix.CreateScale(1) * Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(Vector3.Down * 855 + Vector3.Forward * 200));
            // Clears only depth, so the skybox colors remain but it can never hide anything drawn
            // after it.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
            base.Draw(gameTime);
            dirijabl.DrawBasic(view, proj, true);

            // SaveStateMode.SaveState restores the device state on End, so the sprite pass does
            // not change render states for later 3D drawing.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // Each switch draws the yes or no texture at the y of its button row, reflecting the
            // current flag value.
            switch (Game1.mus)
            {
                case true: spriteBatch.Draw(enabled, new Vector2(ScrW - 256, 90), Color.White); break;
                case false: spriteBatch.Draw(disabled, new Vector2(ScrW - 256, 90), Color.White); break;
            }
            switch (Game1.bloooom)
            {
                case true: spriteBatch.Draw(enabled, new Vector2(ScrW - 256, 180), Color.White); break;
                case false: spriteBatch.Draw(disabled, new Vector2(ScrW - 256, 180), Color.White); break;
            }
            switch (Game1.part)
            {
                case true: spriteBatch.Draw(enabled, new Vector2(ScrW - 256, 270), Color.White); break;
                case false: spriteBatch.Draw(disabled, new Vector2(ScrW - 256, 270), Color.White); break;
            }
            switch (Game1.eff)
            {
                case true: spriteBatch.Draw(enabled, new Vector2(ScrW - 256, 360), Color.White); break;
                case false: spriteBatch.Draw(disabled, new Vector2(ScrW - 256, 360), Color.White); break;
            }
            switch (Game1.shad)
            {
                case true: spriteBatch.Draw(enabled, new Vector2(ScrW - 256, 450), Color.White); break;
                case false: spriteBatch.Draw(disabled, new Vector2(ScrW - 256, 450), Color.White); break;
            }
            spriteBatch.End();

            // The buttons are drawn after the sprite batch has ended, so they appear over the
            // indicators and the 3D scene.
            Music.Draw(gameTime);
            bloom.Draw(gameTime);
            Part.Draw(gameTime);
            Eff.Draw(gameTime);
            Shad.Draw(gameTime);
        }

        #region menu draw helpers

        /// <summary>
        /// Draws every mesh at its parent bone's absolute transform times world, using this menu's
        /// view and projection, with lighting and vertex color turned off. Each mesh effect must be
        /// a BasicEffect, or the foreach cast throws.
        /// </summary>
        private void DrawModelNoLight(Model m_model, Matrix world)
        {
            // Calculate matrices
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model, using BasicEffects
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.VertexColorEnabled = false;
                    effect.LightingEnabled = false;

                    effect.Projection = proj;
                    effect.View = view;
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                }
                mesh.Draw();
            }
        }

        #endregion
    }
}
