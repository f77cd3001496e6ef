/*
 * Scrolling credits screen drawn over a rotating skybox, with a ship model flying past the camera.
 * The constructor fills a list of text lines. LoadContent loads the skybox, logo, font and ship
 * and builds the view and projection matrices that Update and Draw depend on. Each visible Update
 * advances three independent looping counters: the text scroll offset, the skybox rotation and the
 * ship's travel along the view axis. Draw renders the skybox, clears only depth and draws the
 * ship, then draws the logo and every text line in one sprite batch, placed by the scroll offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    class Credits : Menu
    {
        Texture2D soldaviaLogo;
        TextureFont snapItc;
        int ScrW, ScrH;
        List<string> credits = new List<string>();
        /// <summary>
        /// Ship travel along +Z in world units, one unit per visible Update. It runs from -1200 to
        /// 1200 and then restarts, so a full pass takes 2400 updates; it is also exposed through
        /// Disp.
        /// </summary>
        public float disp = -1200f;
        /// <summary>
        /// Scroll offset in pixels, subtracted from every line's y. It starts at -ScrH so the first
        /// line begins at the bottom edge, and it grows by 0.5 on each visible Update.
        /// </summary>
        float displace;
        /// <summary>
        /// Skybox yaw in radians, advanced by 0.001 on each visible Update and reset to 0 at 2π,
        /// which is about 6284 updates per turn.
        /// </summary>
        float rot;
        public float Rotation
        {
            get { return rot; }
            set { rot = value; }
        }
        Model skybox;
        BasicModel dirijabl; //Здесь расположена вся логика по отрисовке корабля на экран
        /// <summary>
        /// Camera matrices set in LoadContent and read by DrawModelNoLight and the ship draw;
        /// before LoadContent runs they hold the all-zero default matrix.
        /// </summary>
        public Matrix view, proj;
        public Matrix View { get { return view; } }
        public Matrix Projection { get { return proj; } }
        public float Disp
        {
            get { return disp; }
            set { disp = value; }
        }
        public Credits(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            ScrW = scrW;
            ScrH = scrH;

            displace = -ScrH;

            // Each entry is one screen line, spaced 30 pixels apart, in the order shown on screen.
            // Empty entries act as blank spacer lines, and entries starting with '-' become green
            // headings in Draw.
            credits.Add("----- SAMPLE STUDIO -----");
            credits.Add("http://studio.example/");
            credits.Add("::::::::::: CREDITS :::::::::::");
            credits.Add("");
            credits.Add("");
            credits.Add("");
            credits.Add("--------- PROGRAMMING ---------");
            credits.Add("");
            credits.Add("Alpha (alpha@mail.example)");
            credits.Add("");
            credits.Add("Bravo (bravo@mail.example)");
            credits.Add("");
            credits.Add("");
            credits.Add("------------- ART -------------");
            credits.Add("");
            credits.Add("Alpha (alpha@mail.example)");
            credits.Add("");
            credits.Add("Bravo (bravo@mail.example)");
            credits.Add("");
            credits.Add("Charlie (charlie@mail.example)");
            credits.Add("");
            credits.Add("Delta (delta@mail.example)");
            credits.Add("");
            credits.Add("Echo (echo@mail.example)");
            credits.Add("");
            credits.Add("Foxtrot (foxtrot@mail.example)");
            credits.Add("");
            credits.Add("");
            credits.Add("------------ SOUND ------------");
            credits.Add("");
            credits.Add("Golf (golf@mail.example)");
            credits.Add("");
            credits.Add("Alpha (alpha@mail.example)");
            credits.Add("");
            credits.Add("Hotel (hotel@mail.example)");
            credits.Add("");
            credits.Add("India (india@mail.example)");
            credits.Add("");
            credits.Add("");
            credits.Add("-------- BETA-TESTING --------");
            credits.Add("");
            credits.Add("Golf (golf@mail.example)");
            credits.Add("");
            credits.Add("Delta (delta@mail.example)");
            credits.Add("");
            credits.Add("India (india@mail.example)");
            credits.Add("");
            credits.Add("Echo_1995 (echo@mail.example)");
            credits.Add("");
            credits.Add("");
            credits.Add("------- BIG THANKS TO -------");
            credits.Add("");
            credits.Add("Microsoft for C# and XNA! =)");
            credits.Add("");
            credits.Add("JigLibX developers");
            credits.Add("");
            credits.Add("Metallica, their songs helped me (Alpha) to write this!");
            credits.Add("");
            credits.Add("Golf for his awesome music!");
            credits.Add("");
            credits.Add("Bravo for his levels");
            credits.Add("");
            credits.Add("Me (Alpha) =) This game is my idea ;)");
            credits.Add("");
            credits.Add("----- Message from Alpha -----");
            credits.Add("Thanks to all who helped me in");
            credits.Add("this hard thing: my mom, dad");
            credits.Add("brother (Delta), my friends:");
            credits.Add("");
            credits.Add("Juliett *Kilo*");
            credits.Add("Mike *November*");
            credits.Add("for critics,");
            credits.Add("");
            credits.Add("Oscar *Papa*");
            credits.Add("Quebec *Romeo*");
            credits.Add("Sierra *Tango*");
            credits.Add("for encouragement ;)");
            credits.Add("");
            credits.Add("----- Message from Delta -----");
            credits.Add("Big thanks to all who made this");
            credits.Add("game, especially my brother Alpha.");
            credits.Add("Without him we didn't see that cool");
            credits.Add("game and Sample Studio team.");
            credits.Add("Almost all of Soldavia accessories");
            credits.Add("are made by me.");
            credits.Add("And remember: ONOTOLE IS WATCHING YOU! :D");
            credits.Add("");
            credits.Add("");
            credits.Add("----- Message from Bravo -----");
            credits.Add("Thanks");
            credits.Add("");
            credits.Add("");
            credits.Add("----- Message from Golf-2 -----");
            credits.Add("I have no representation " +
                        "how I have been writing music" +
                        " to this game: it has never worked!!!");
            credits.Add("");
            credits.Add("");
            credits.Add("----- SAMPLE STUDIO -----");
            credits.Add("http://studio.example/");
        }

        protected override void LoadContent()
        {
            DateTime dt = DateTime.Now;
            int hour = dt.Hour;
            // Local hours 7 to 17 inclusive select the daytime skybox; every other hour, including
            // 6 and 18, selects the other one.
            if (hour < 18 && hour > 6)
                skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical");
            else
                skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");
            soldaviaLogo = Game.Content.Load<Texture2D>("Textures/Menus/Soldavia_beta");
            snapItc = new TextureFont(Game.Content, "snapitc");
            dirijabl = new BasicModel();
            dirijabl.LoadModel(Game.Content, "dirijabl");  //загрузка конкретной модели из папки с моделями
            dirijabl.MeasureModel();
            // 45° vertical field of view at the screen's aspect ratio, clipping between 0.1 and
            // 10000 units.
            proj = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                (float)ScrW / (float)ScrH, 0.1f, 10000f);
            // The camera sits 75 units along +Z looking at the origin, so the ship, moving along
            // +Z, flies toward and then past the viewer.
            view = Matrix.CreateLookAt(Vector3.Backward * 75, Vector3.Zero, Vector3.Up);
            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                // The scroll wraps once the offset reaches 32 pixels per entry. With the 98
                // entries added in the constructor that is 3136, when the last line sits at 97*30
                // - 3136 = -226, already above the screen.
                if (displace >= credits.Count * 32)
                    displace = -ScrH;
                rot += 0.001f;
                if (rot >= MathHelper.TwoPi)
                    rot = 0;
                displace += 0.5f;

                CheckIfEnabled();
                // Escape rewinds the scroll so the next visit starts from the bottom again, then
                // switches the game state back to the main menu.
                if (InputManager.IsKeyTriggered(Keys.Escape))
                {
                    displace = -ScrH;
                    System.Diagnostics.Debug.WriteLine("Credits catched Escape");
                    Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                }

                disp++;
                // The ship gets only a translation, and its world matrix is rebuilt from disp on
                // every visible Update.
                dirijabl.WorldMatrix = Matrix.CreateTranslation(Vector3.Backward * disp);
                if (disp > 1200f)
                    disp = -1200f;
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // The skybox is drawn first, spun by rot, lowered 855 units and pushed 200 units along
            // -Z.
            DrawModelNoLight(skybox, Matrix.CreateScale(1)
                * Matrix.CreateRotationY(rot)
                * Matrix.CreateTranslation(Vector3.Down * 855 + Vector3.Forward * 200));
            // Clearing only the depth buffer keeps the skybox pixels on screen but lets the ship
            // draw in front of them, however far away the skybox geometry lies.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
            dirijabl.DrawBasic(view, proj, true);
            base.Draw(gameTime);
            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;
            // SaveStateMode.SaveState restores the device render state when the batch ends, so the
            // next frame's 3D drawing is not left with sprite settings.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(soldaviaLogo, new Vector2((ScrW - soldaviaLogo.Width) / 2, 100), Color.White);
            // Each line is centred horizontally by its measured width and placed at y = i*30 -
            // displace. Example: with ScrH 720 the offset starts at -720, so entry 10 sits at
            // 1020, below the screen; once the offset reaches 0 it sits at 300.
            for (int i = 0; i < credits.Count; i++)
            {
                if (!credits[i].StartsWith("-"))
                {
                    snapItc.DrawString(spriteBatch, credits[i],
                    new Vector2((ScrW - snapItc.MeasureString(credits[i])) / 2, (i * 30) - (int)displace),
                    Color.White);

                }
                else
                {
                    snapItc.DrawString(spriteBatch, credits[i],
                    new Vector2((ScrW - snapItc.MeasureString(credits[i])) / 2, (i * 30) - (int)displace),
                    Color.Lime);
                }
                // A few lines, matched by prefix, are drawn a second time in pink on top of the
                // colour chosen above.
                if (credits[i].StartsWith("Quebec") || credits[i].StartsWith("Oscar") ||
                    credits[i].StartsWith("Sierra") || credits[i].StartsWith("for encouragement"))
                {
                    snapItc.DrawString(spriteBatch, credits[i],
                    new Vector2((ScrW - snapItc.MeasureString(credits[i])) / 2, (i * 30) - (int)displace),
                    Color.Pink);
                }
            }
            spriteBatch.End();
        }
        void DrawModelNoLight(Model m_model, Matrix world)
        {
            // The bone transforms are copied so that each mesh is placed by its parent bone's
            // absolute transform multiplied by the given world matrix.
            Matrix[] boneTransform = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(boneTransform);
            foreach (ModelMesh mesh in m_model.Meshes)  //Рисование 3д-модели...
            {
                // A foreach with a BasicEffect loop variable casts each effect, so a mesh using
                // any other effect type throws InvalidCastException here.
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
