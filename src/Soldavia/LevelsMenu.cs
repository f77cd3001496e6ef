/*
 * Level-selection menu with a zone index from 0 to 9 and a level index from 1 to 6, each cycled by
 * arrow buttons. A selection is locked when the saved progress for its zone is below the level.
 * Play copies zone and level into Game1 and switches the game state to InGame. Each arrow click
 * calls GetTop, which refreshes the lock flag and Game1.zone and, when online, asks Savegame for
 * that zone and level's top scores; the first three are drawn. The background is a slowly turning
 * skybox chosen by time of day, plus a model moving back and forth along the camera axis.
 */
namespace Soldavia
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.Collections.Generic;

    internal class LevelsMenu : Menu
    {
        /// <summary>
        /// Screen size from the constructor, used for the projection aspect ratio and for every
        /// horizontally centred position.
        /// </summary>
        private int ScrW;
        private int ScrH;
        public Matrix view;
        public Matrix proj;
        private Model skybox;
        private Button nextZone;
        private Button prevZone;
        private Button nextLvl;
        private Button prevLvl;
        private Button play;
        /// <summary>
        /// Set only by CheckIfLvlLocked; while true, Play shows an error instead of starting the
        /// level.
        /// </summary>
        private bool IsLocked;
        private Texture2D tropical;
        private Texture2D ice;
        private Texture2D lava;
        private Texture2D space;
        private Texture2D virtu;
        private Texture2D architect;
        private Texture2D rain;
        private Texture2D city;
        private Texture2D forest;
        private Texture2D castle;
        private Texture2D locked;
        private Texture2D top3;
        /// <summary>
        /// Selects both the zone banner drawn and the zone name used for saves and scores; the zone
        /// arrows wrap it within 0 to 9.
        /// </summary>
        private int zoneNum;
        /// <summary>
        /// Wraps within 1 to 6 in the level arrow handlers and is compared against the saved
        /// progress of the current zone.
        /// </summary>
        private int lvlNum = 1;
        private GaldeNia.BasicModel dirijabl;
        /// <summary>
        /// Skybox yaw in radians. It grows by 0.001 per visible Update and resets to 0 at 2π, so
        /// one turn takes about 6283 updates.
        /// </summary>
        private float rot;
        /// <summary>
        /// Model offset along Vector3.Backward. It rises by 1 per visible Update from -1199 to 1201
        /// and then resets to -1200, so one pass takes 2401 updates.
        /// </summary>
        public float disp = -1200f;
        private KeyboardState currKey;
        private KeyboardState prevKey;
        public Matrix View
        {
            get
            {
                return view;
            }
        }
        public Matrix Projection
        {
            get
            {
                return proj;
            }
        }
        public float Rotation
        {
            get
            {
                return rot;
            }
            set
            {
                rot = value;
            }
        }
        public float Disp
        {
            get
            {
                return disp;
            }
            set
            {
                disp = value;
            }
        }

        /// <summary>
        /// Only stores the screen size; buttons, textures and matrices are created in LoadContent,
        /// which Update and Draw depend on.
        /// </summary>
        public LevelsMenu(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            ScrW = scrW;
            ScrH = scrH;
        }

        protected override void LoadContent()
        {
            DateTime now = DateTime.Now;
            // An hour strictly between 6 and 18 (07:00 to 17:59 local time) loads the Tropical
            // skybox; any other hour loads Space.
            if (now.Hour < 18 && now.Hour > 6)
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical");
            }
            else
            {
                skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");
            }

            // The x of 0 is replaced further down, where every button position is computed from
            // ScrW.
            nextZone = new Button(Game, Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/arrow_right"), new Vector2(0, 100), this);
            prevZone = new Button(Game, Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/arrow_left"), new Vector2(0, 100), this);

            nextZone.ButtonClicked += new EventHandler(nextZoneClicked);
            prevZone.ButtonClicked += new EventHandler(prevZoneClicked);

            tropical = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/tropical");
            ice = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/ice");
            lava = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/lava");
            space = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/space");
            virtu = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/virtual");
            architect = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/architect");
            rain = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/rain");
            city = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/city");
            forest = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/forest");
            castle = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/castle");
            top3 = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/top3_v2");

            locked = Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/locked");
            nextLvl = new Button(Game, Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/arrow_right"), new Vector2(0, 230), this);
            prevLvl = new Button(Game, Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/arrow_left"), new Vector2(0, 230), this);

            nextLvl.ButtonClicked += new EventHandler(nextLvlClicked);
            prevLvl.ButtonClicked += new EventHandler(prevLvlClicked);

            play = new Button(Game, Game.Content.Load<Texture2D>(@"Textures/Menus/LevelsMenu/play"), new Vector2(0, 330), this);
            play.ButtonClicked += new EventHandler(PlayClicked);

            dirijabl = new GaldeNia.BasicModel();
            dirijabl.LoadModel(Game.Content, "dirijabl");
            dirijabl.MeasureModel();

            // 45° field of view at the screen aspect ratio. The float cast avoids integer
            // division: 1280 by 720 gives 1.777 rather than 1.
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ScrW / (float)ScrH, 0.1f, 10000.0f);
            // Vector3.Backward is +Z, so the camera sits 75 units out looking at the origin. The
            // model, moved along the same axis, passes through the camera at disp 75.
            view = Matrix.CreateLookAt(Vector3.Backward * 75, Vector3.Zero, Vector3.Up);

            // Zone arrows sit 400 left and 336 right of centre: with ScrW 1280 they land at x 240
            // and 976. Level arrows below land at 490 and 726, and Play at (1280 - 512) / 2 = 384.
            prevZone.Position = new Vector2(ScrW / 2 - 400, 100);
            nextZone.Position = new Vector2(ScrW / 2 + 336, 100);

            prevLvl.Position = new Vector2(ScrW / 2 - 150, 230);
            nextLvl.Position = new Vector2(ScrW / 2 + 86, 230);

            play.Position = new Vector2((ScrW-512)/2, 330);

            base.LoadContent();
        }

        protected virtual void nextZoneClicked(object sender, EventArgs e)
        {
            // Wraps 9 back to 0; GetTop then refreshes the lock state and the scores for the new
            // selection.
            zoneNum++;
            if (zoneNum > 9)
            {
                zoneNum = 0;
            }
            GetTop();
        }

        protected virtual void prevZoneClicked(object sender, EventArgs e)
        {
            // Wraps 0 around to 9.
            zoneNum--;
            if (zoneNum < 0)
            {
                zoneNum = 9;
            }
            GetTop();
        }

        protected virtual void PlayClicked(object sender, EventArgs e)
        {
            // An unlocked selection is written into Game1's static fields first, then the InGame
            // state is requested. A locked one shows an error message box and leaves the state
            // unchanged.
            if (!IsLocked)
            {
                Game1.lvlNum = lvlNum;
                Game1.zoneN = zoneNum;
                Game1.gameListener.StateOfGame = Game1.GameState.InGame;
            }
            else
            {
                List<string> lst = new List<string>();
                lst.Add("Sorry, but you");
                lst.Add("haven't unlocked");
                lst.Add("this level yet");
                Game1.scrMgr.MsgBox.Show("Error!", lst, MsgBox.Error);
            }

        }

        protected virtual void nextLvlClicked(object sender, EventArgs e)
        {
            // Wraps 6 back to 1.
            lvlNum++;
            if (lvlNum > 6)
            {
                lvlNum = 1;
            }
            GetTop();
        }

        protected virtual void prevLvlClicked(object sender, EventArgs e)
        {
            // Wraps 1 around to 6.
            lvlNum--;
            if (lvlNum < 1)
            {
                lvlNum = 6;
            }
            GetTop();
        }

        private void CheckIfLvlLocked()
        {
            // Starts locked and unlocks only when the saved highest level for the zone is at least
            // lvlNum. The save array must hold at least ten entries, since zoneNum reaches 9.
            IsLocked = true;

            switch (zoneNum)
            {
                case 0:
                    Game1.zone = "Tropical";
                    break;
                case 1:
                    Game1.zone = "Ice";
                    break;
                case 2:
                    Game1.zone = "Lava";
                    break;
                case 3:
                    Game1.zone = "Space";
                    break;

                case 4:
                    Game1.zone = "Virtual";
                    break;
                case 5:
                    Game1.zone = "Architect";
                    break;
                case 6:
                    Game1.zone = "Rain";
                    break;
                case 7:
                    Game1.zone = "City";
                    break;

                case 8:
                    Game1.zone = "Forest";
                    break;
                case 9:
                    Game1.zone = "Castle";
                    break;
            }

            // A stored value below 1 is raised to 1 in the save, which keeps level 1 of every zone
            // open. For example, lvls[2] = 0 becomes 1, so level 1 unlocks while level 2 stays
            // locked.
            if (Game1.PlayerSave.lvls[zoneNum] < 1)
            {
                Game1.PlayerSave.lvls[zoneNum] = 1;
            }
            if (Game1.PlayerSave.lvls[zoneNum] >= lvlNum)
            {
                IsLocked = false;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Animation, Escape handling and button input run only while the menu is visible;
            // base.Update runs on every frame.
            if (Visible)
            {
                rot += 0.001f;
                if (rot >= MathHelper.TwoPi)
                {
                    rot = 0;
                }

                CheckIfEnabled();

                prevKey = currKey;
                currKey = Keyboard.GetState();

                if (InputManager.IsKeyTriggered(Keys.Escape))
                {
                    Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                }

                disp += 1.0f;
                dirijabl.WorldMatrix = Matrix.CreateTranslation(Vector3.Backward * disp);
                if (disp > 1200)
                {
                    disp = -1200;
                }

                // Buttons are updated, and so can react, only while ButtonsActive is true.
                if (ButtonsActive)
                {
                    prevZone.Update(gameTime);
                    nextZone.Update(gameTime);

                    prevLvl.Update(gameTime);
                    nextLvl.Update(gameTime);

                    play.Update(gameTime);
                }
            }
            base.Update(gameTime);
        }
        
        public override void Draw(GameTime gameTime)
        {
            // The skybox turns about Y by rot and is pushed 855 units down and 200 forward, then
            // drawn unlit.
            DrawModelNoLight(skybox,
                Matrix.CreateScale(1.0f) *
                Matrix.CreateRotationY(rot) *
                Matrix.CreateTranslation(Vector3.Down * 855 + Vector3.Forward * 200));
            // Only depth is cleared, keeping the skybox colours while making sure it never hides
            // the model drawn next.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            dirijabl.DrawBasic(view, proj, true);

            base.Draw(gameTime);

            SpriteBatch sBatch = ((Game1)Game).SpriteBatch;
            // SaveState restores the device render states on End, so this sprite pass leaves the
            // 3D state as it found it.
            sBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            int i;

            switch (zoneNum)
            {
                case 0:
                    sBatch.Draw(tropical, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 1:
                    sBatch.Draw(ice, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 2:
                    sBatch.Draw(lava, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 3:
                    sBatch.Draw(space, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;

                case 4:
                    sBatch.Draw(virtu, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 5:
                    sBatch.Draw(architect, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 6:
                    sBatch.Draw(rain, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 7:
                    sBatch.Draw(city, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;

                case 8:
                    sBatch.Draw(forest, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
                case 9:
                    sBatch.Draw(castle, new Vector2(ScrW / 2 - 375, 50), Color.White);
                    break;
            }

            Game1.DrawNumber(sBatch, lvlNum, new Vector2(ScrW / 2 - 44, 215), 1.5f, Color.White);

            // The lock overlay is centred horizontally for a 128-pixel-wide image, over the level
            // number.
            if (IsLocked)
            {
                sBatch.Draw(locked, new Vector2((ScrW-128)/2, 210), Color.White);
            }
            

            // The score panel is stretched to 600 by 300 and centred horizontally.
            sBatch.Draw(top3, new Rectangle((ScrW - 600) / 2, 440, 600, 300), Color.White);

            // Each entry is drawn on its own line. The break once i exceeds 2 caps the list at
            // three lines, at y 460, 503 and 546; an empty collection draws none.
            i = 0;
            foreach (KeyValuePair<string,float> kvp in Savegame.top5)
            {
                i++;

                // Each line shows the key, then the value in seconds; with ScrW 1280 the text
                // starts at x 460.
                Game1.snapItc.DrawString(sBatch, kvp.Key + " - " + kvp.Value.ToString() + "s", new Vector2((ScrW - 400) / 2 + 20, 417 + i * 43), Color.White);

                if (i > 2)
                {
                    break;
                }
            }

            sBatch.End();


            // Buttons draw after sBatch.End, outside this sprite batch.
            prevLvl.Draw(gameTime);
            nextLvl.Draw(gameTime);

            prevZone.Draw(gameTime);
            nextZone.Draw(gameTime);

            play.Draw(gameTime);
        }

        /// <summary>
        /// Draws every mesh with lighting and vertex colours off, using this menu's view and
        /// projection. Each mesh's absolute bone transform is applied before the caller's world
        /// matrix. The foreach cast needs every effect to be a BasicEffect, or it throws.
        /// </summary>
        private void DrawModelNoLight(Model m_model, Matrix world)
        {
            Matrix[] worldTransforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(worldTransforms);
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect e in mesh.Effects)
                {
                    e.VertexColorEnabled = false;
                    e.LightingEnabled = false;
                    e.Projection = proj;
                    e.View = view;
                    e.World = worldTransforms[mesh.ParentBone.Index] * world;
                }
                mesh.Draw();
            }
        }

        public void GetTop()
        {
            // The lock check runs first, so the flag drawn next matches the selection whose scores
            // are requested.
            CheckIfLvlLocked();
            string zone = ""; 
            switch (zoneNum)
            {
                case 0:
                    zone = "Tropical";
                    break;
                case 1:
                    zone = "Ice";
                    break;
                case 2:
                    zone = "Lava";
                    break;
                case 3:
                    zone = "Space";
                    break;

                case 4:
                    zone = "Virtual";
                    break;
                case 5:
                    zone = "Architect";
                    break;
                case 6:
                    zone = "Rain";
                    break;
                case 7:
                    zone = "City";
                    break;

                case 8:
                    zone = "Forest";
                    break;
                case 9:
                    zone = "Castle";
                    break;
            }

            // Scores are requested only when Game1.HasInternet is true.
            if (Game1.HasInternet)
            {
                Savegame.GetTop5(zone, lvlNum);
            }
        }
    }
}
