/*
 * Title screen shown while the shared game state is PressEnter: a rotating skybox chosen by the
 * local hour, an airship model flying along the Z axis, a blinking prompt, a fading logo and one
 * button. Update advances the counters Draw reads (blinking, rot, disp) and sets Visible from the
 * game state; Enter moves to Login, with an offline notice when there is no Internet, and Escape
 * exits. LoadContent has to run before Update or Draw, since it creates the model, camera
 * matrices, textures and button they both use.
 */
#region using

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
#endregion

namespace Soldavia
{
    /// <summary>
    /// Klasa gameMenu to menu koncowe
    /// i glowne. Definie wszystkie opcje koncowe
    /// gry.
    /// </summary>
    public class StartMenu : Menu
    {
        Texture2D soldaviaLogo;
        Texture2D pressEnter;

        /// <summary>
        /// Screen size from the constructor, used for the projection aspect ratio and to place the
        /// prompt, logo and button.
        /// </summary>
        int ScrW;
        int ScrH;

        Model skybox;

        public bool ShowMenu
        {
            get { return show; }
            set { show = value; }
        }

        Button evralin;

        /// <summary>
        /// Frame counter running from 0 to 120; Draw fades the prompt in over the first 60 values
        /// and out over the rest.
        /// </summary>
        int blinking = 0;
        GaldeNia.BasicModel dirijabl;

        public Matrix view;
        public Matrix proj;

        public Matrix View
        {
            get { return view; }
        }

        public Matrix Projection
        {
            get { return proj; }
        }

        bool show = false;
        /// <summary>
        /// Skybox yaw in radians; it grows by 0.001 each visible update and wraps to 0 at 2π.
        /// </summary>
        float rot = 0f;

        public float Rotation
        {
            get { return rot; }
            set { rot = value; }
        }

        public StartMenu(Game game,int scrW, int scrH,
            Game1.GameState gs)
            : base(game,gs)
        {
            ScrW = scrW;
            ScrH = scrH;
        }

        protected override void LoadContent()
        {
            DateTime time = DateTime.Now;
            int h = time.Hour;
            // Hours 7 through 17 pick the tropical skybox; every other hour, including 6 and 18,
            // picks the space one.
            if (h < 18 && h > 6)
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical");
            }
            else
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");
            }

            soldaviaLogo = Game.Content.Load<Texture2D>(
                "Textures/Menus/Soldavia_beta");

            pressEnter = Game.Content.Load<Texture2D>(
                "Textures/Menus/pressanykey");

            //Model
            dirijabl = new GaldeNia.BasicModel();
            dirijabl.LoadModel(Game.Content, "dirijabl");
            dirijabl.MeasureModel();
          //  cameras

            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45),
                (float)ScrW / ScrH, 0.1f, 10000f);
            // Camera 75 units along +Z (Vector3.Backward) looking at the origin, with a 45° field
            // of view and near and far planes at 0.1 and 10000.
            view = Matrix.CreateLookAt(Vector3.Backward * 75f,
                Vector3.Zero, Vector3.Up);

            evralin = new Button(Game, Game.Content.Load<Texture2D>(
                "Textures/Menus/evralin"), Vector2.Zero, this);
            // Left edge of the screen, 256 pixels above the bottom.
            evralin.Position = new Vector2(0f, ScrH - 256);

            evralin.ButtonClicked +=
                new EventHandler(EvraLinClicked);

            base.LoadContent();
        }

        /// <summary>
        /// Airship position along +Z: it starts at -1200 and grows by 1 per visible update.
        /// </summary>
        public float disp = -1200f;

        public float Disp
        {
            get { return disp; }
        }

        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                blinking++;
                if (blinking > 120)
                {
                    blinking = 0;
                }
                rot += 0.001f;
                if (rot >= MathHelper.TwoPi)
                {
                    rot = 0;
                }
                
                CheckIfEnabled();

                // Both branches go to Login; without Internet the player is also marked as not
                // logged in and shown the notice first.
                if (InputManager.IsKeyTriggered(Keys.Enter))
                {
                    if (Game1.HasInternet)
                    {
                        Game1.gameListener.StateOfGame =
                            Game1.GameState.Login;
                    }
                    else
                    {
                        List<string> msgData = new List<string>();
                        msgData.Add("No Internet");
                        msgData.Add("connection!");
                        msgData.Add("Certain options");
                        msgData.Add("unavalaible.");
                        Game1.scrMgr.MsgBox.Show("No Internet!",msgData,3);
                        Game1.Logged = false;
                        Game1.gameListener.StateOfGame =
                            Game1.GameState.Login;
                    }
                }

                // The menu keeps its own keyboard snapshots so Escape only counts on the frame it
                // goes down.
                prevKey = currKey;
                currKey = Keyboard.GetState();

                if (prevKey.IsKeyUp(Keys.Escape) && currKey.IsKeyDown(Keys.Escape))
                {
                    Game.Exit();
                }

                // The world matrix is built before the wrap check, so the ship sits at 1201 for
                // one frame and then jumps to -1200; one full pass takes 2401 updates.
                disp++;

                dirijabl.WorldMatrix = Matrix.
                    CreateTranslation(Vector3.Backward * disp );

                if (disp > 1200f)
                {
                    disp = -1200f;
                }

                evralin.Update(gameTime);
            }

            // Runs on every update, even when hidden, so the menu shows again as soon as the state
            // returns to PressEnter; the visible block only runs from the next update on.
            if (Game1.gameListener.StateOfGame == Game1.GameState.PressEnter)
            {
                Visible = true;
            }
            else
            {
                Visible = false;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                // Skybox moved 855 units down and 200 units toward -Z, turned about Y by rot.
                DrawModelNoLight(skybox, Matrix.CreateScale(1f) *
                    Matrix.CreateRotationY(rot) *
                    Matrix.CreateTranslation(Vector3.Down * 855f
                    + Vector3.Forward * 200f));

                // Only the depth buffer is cleared after the skybox, so its colors stay as
                // background but it cannot hide the airship drawn next.
                GraphicsDevice.Clear(ClearOptions.DepthBuffer,
                    Color.Black, 1.0f, 0);
                dirijabl.DrawBasic(view, proj, true);

                base.Draw(gameTime);

                SpriteBatch sb = ((Game1)Game).SpriteBatch;
                sb.Begin(SpriteBlendMode.AlphaBlend,
                    SpriteSortMode.Deferred,
                    SaveStateMode.SaveState);
                // blinking 30 gives alpha 0.5 while fading in; in the other branch 90 gives 1 -
                // 0.5 = 0.5 and 120 gives 0.
                if (blinking < 60)
                {
                    float alpha = blinking / 60f;
                    sb.Draw(pressEnter,
                        new Vector2(
                            (ScrW - pressEnter.Width) / 2,
                           ScrH - 150f),
                           new Color(1f, 1f, 1f, alpha));
                }
                if (blinking >= 60)
                {
                    float alpha = (blinking - 60) / 60f;
                    alpha = 1f - alpha;
                    sb.Draw(pressEnter,
                        new Vector2((ScrW - pressEnter.Width) / 2,
                            ScrH - 150f),
                            new Color(1f, 1f, 1f, alpha));
                }
                // The logo fades in once, over the total time from 5 s to 7 s; the screen shows
                // from 6.0 s, where logoAlpha is 0.5, and logoAlpha reaches 1 at 7 s. Otherwise it stays 1.
                float logoAlpha = 1f;
                // Seconds is the seconds part of the total time, so the title counts 0 to 59 and
                // then starts again.
                Game.Window.Title = gameTime.TotalGameTime.Seconds.ToString();
                if (gameTime.TotalGameTime.TotalSeconds > 5 && gameTime.TotalGameTime.TotalSeconds <= 7)
                {
                    // Rebuilds elapsed milliseconds from the Seconds and Milliseconds parts, which
                    // match the total inside this window: at 6.5 s it gives (6000 + 500 - 5000) /
                    // 2000 = 0.75.
                    logoAlpha = (gameTime.TotalGameTime.Seconds * 1000 + gameTime.TotalGameTime.Milliseconds - 5000f) / 2000f;
                }
                sb.Draw(
                    soldaviaLogo,
                    new Vector2(
                        (ScrW - soldaviaLogo.Width) / 2, 100f),
                        new Color(1f,1f,1f,logoAlpha));
                sb.End();

                evralin.Draw(gameTime);
            }
        }

        protected virtual void EvraLinClicked(object sender, EventArgs e)
        {
            // Requests exit, then starts openraw.exe as a separate process.
            Game.Exit();
            Process.Start("openraw.exe");
        }

        private void DrawModelNoLight(
            Model m_model, Matrix world)
        {
            // Absolute bone transforms place each mesh in model space before the given world
            // matrix is applied, and the menu camera is reused. Every mesh effect has to be a
            // BasicEffect, since the loop casts each one; lighting and vertex colors are turned
            // off so the model shows unshaded.
            Matrix[] transforms =
                new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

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

        /// <summary>
        /// Snapshots for Escape edge detection; prevKey starts as a default state with no keys
        /// down.
        /// </summary>
        KeyboardState currKey;
        KeyboardState prevKey;
    }
}
