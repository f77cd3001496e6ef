/*
 * This is a character customization screen. Four buttons step the shared Game1 indices for
 * accessory, eyes, mouth and color: a left click moves to the next value, a right click to the
 * previous one, and both wrap around. While the menu is visible, Update spins the skybox, lets
 * Left and Right orbit the camera, updates the buttons and positions the accessory. Escape saves
 * the skin and the config, then returns to MainMenu. Draw renders the unlit skybox, clears depth,
 * then draws the ball body, the chosen accessory, the boots and the hands, followed by a help line
 * and the buttons.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;

namespace Soldavia.Menus
{
    public class ProfileMenu : Menu
    {
        /// <summary>
        /// This is the camera's orbit angle around Y in radians. Each Update moves it by 0.01 while
        /// Left or Right is held.
        /// </summary>
        private float camRot = -0.5f;

        private Model skybox;

        private Button acces;
        private Button color;
        private Button eyes;
        private Button mouth;

        private bool show = false;
        public bool ShowMenu { get { return show; } set { show = value; } }

        /// <summary>
        /// view is rebuilt on every visible Update, while proj stays fixed after construction.
        /// </summary>
        public Matrix view;
        public Matrix proj;

        private int ScrW;
        private int ScrH;

        public Matrix View { get { return view; } }
        public Matrix Projection { get { return proj; } }

        /// <summary>
        /// Skybox spin angle, which grows by 0.001 on each visible Update.
        /// </summary>
        private float rot;
        public float Rotation { get { return rot; } set { rot=value; } }

        public ProfileMenu(Game game, int scrW, int scrH, Game1.GameState gs)
            : base(game, gs)
        {
            ScrW = scrW;
            ScrH = scrH;

            // This uses a 60-degree field of view with the aspect ratio taken from the screen
            // size; for example, 1280 by 720 gives about 1.78. The near plane is 1 and the far
            // plane is 3000.
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60.0f), (float)scrW / (float)scrH, 1.0f, 3000.0f);
            // The starting camera is 80 units behind and 25 units up, looking at the origin. The
            // first visible Update replaces it with the orbiting view.
            view = Matrix.CreateLookAt(Vector3.Backward * 80 + Vector3.Up * 25, Vector3.Zero, Vector3.Up);
        }

        protected override void LoadContent()
        {
            // Hours 7 to 17 pick the tropical skybox; every other hour picks the space skybox.
            int hour = DateTime.Now.Hour;
            if (hour < 18 && hour > 6)    skybox = Game.Content.Load<Model>("Skyboxes/Tropical/Tropical"); else skybox = Game.Content.Load<Model>("Skyboxes/Space/Space");

            acces = new Button(Game, LoadTexture("Textures/Menus/ProfileMenu/acces"), new Vector2(10, 200), this);
            eyes = new Button(Game, LoadTexture("Textures/Menus/ProfileMenu/eyes"), new Vector2(10, 300), this);
            mouth = new Button(Game, LoadTexture("Textures/Menus/ProfileMenu/mouth"), new Vector2(10, 400), this);
            color = new Button(Game, LoadTexture("Textures/Menus/ProfileMenu/color"), new Vector2(10, 500), this);

            acces.ButtonClicked += acces_ButtonClicked;
            acces.ButtonRClicked += acces_ButtonRClicked;
            eyes.ButtonClicked += eyes_ButtonClicked;
            eyes.ButtonRClicked += eyes_ButtonRClicked;
            mouth.ButtonClicked += mouth_ButtonClicked;
            mouth.ButtonRClicked += mouth_ButtonRClicked;
            color.ButtonClicked += color_ButtonClicked;
            color.ButtonRClicked += color_ButtonRClicked;


            base.LoadContent();
        }

        /// <summary>
        /// Color, mouth and eyes each wrap within a fixed range: color 0 to 19, mouth 0 to 10 and
        /// eyes 0 to 7. For example, a right click on color at 0 gives 19. Each of these handlers
        /// sets RequestFace, but the accessory handlers do not.
        /// </summary>
        void color_ButtonRClicked(object sender, EventArgs e)
        {
            Game1.chrClr--;
            if (Game1.chrClr < 0) Game1.chrClr = 19;
            Game1.RequestFace = true; 
        }

        void color_ButtonClicked(object sender, EventArgs e)
        {
            Game1.chrClr++;
            if (Game1.chrClr > 19) Game1.chrClr = 0;
            Game1.RequestFace = true;
        }

        void mouth_ButtonRClicked(object sender, EventArgs e)
        {
            Game1.chrMouth--;
            if (Game1.chrMouth < 0) Game1.chrMouth = 10;
            Game1.RequestFace = true;
        }

        void mouth_ButtonClicked(object sender, EventArgs e)
        {
            Game1.chrMouth++;
            if (Game1.chrMouth > 10) Game1.chrMouth = 0;
            Game1.RequestFace = true;

        }

        void eyes_ButtonRClicked(object sender, EventArgs e)
        {
            Game1.chrEyes--;
            if (Game1.chrEyes < 0)  Game1.chrEyes = 7;
            Game1.RequestFace = true;
        }

        void eyes_ButtonClicked(object sender, EventArgs e)
        {
            Game1.chrEyes++;
            if (Game1.chrEyes > 7) Game1.chrEyes = 0;
            Game1.RequestFace = true;
        }

        /// <summary>
        /// The accessory range is 0 to accModels.Count inclusive. 0 means no accessory, and n draws
        /// accModels[n-1]. With three models, a right click at 0 gives 3.
        /// </summary>
        void acces_ButtonRClicked(object sender, EventArgs e)
        {
            Game1.accNum--;
            if (Game1.accNum < 0) Game1.accNum = Game1.accModels.Count;
        }

        void acces_ButtonClicked(object sender, EventArgs e)
        {
            Game1.accNum++;
            if (Game1.accNum > Game1.accModels.Count) Game1.accNum = 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                rot += 0.001f;

                // The skin indices and the config are saved before the state switches to MainMenu.
                if (InputManager.IsKeyTriggered(Keys.Escape))   //back to main menu, save
                {
                    Savegame.SaveSkin(Game1.PlayerSave, Game1.accNum, Game1.chrEyes, Game1.chrMouth, Game1.chrClr);
                    Savegame.Save(Game1.PlayerSave, Game1.cfg[0]);
                    Game1.gameListener.StateOfGame = Game1.GameState.MainMenu;
                }

                    if (InputManager.IsKeyPressed(Keys.Left))
                        camRot += 0.01f;
                    if (InputManager.IsKeyPressed(Keys.Right))
                        camRot -= 0.01f;

                    // The body's world matrix is set again every frame, so it always sits at scale
                    // 0.8, 2 units up, whatever last changed it.
                    Game1.chr_ball.WorldMatrix = Matrix.CreateScale(0.8f) * Matrix.CreateTranslation(Vector3.Up * 2);
                    Game.Window.Title = Game1.accNum.ToString();

                acces.Update(gameTime);
                eyes.Update(gameTime);
                mouth.Update(gameTime);
                color.Update(gameTime);

                // This runs after the button updates, so the accessory matrix uses this frame's
                // accNum.
                Game1.SetupAccMatrix(Game1.accNum, Vector3.Zero, 0);

                // The offset (0, 15, 80) is rotated around Y by camRot and aimed at the origin. At
                // camRot 0, the camera sits on the +Z axis.
                view = Matrix.CreateLookAt(Vector3.Transform(Vector3.Backward * 80 + Vector3.Up*15, Matrix.CreateRotationY(camRot)), Vector3.Zero, Vector3.Up);
             
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SetRenderStates();


            // The skybox turns by rot and is moved 1055 units down and 200 units forward.
            DrawModelNoLight(skybox, Matrix.CreateScale(1) * Matrix.CreateRotationY(rot) * Matrix.CreateTranslation(Vector3.Down*1055 + Vector3.Forward*200));

            // Only depth is cleared, so the skybox colours stay visible while the character always
            // draws in front of them.
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black , 1, 0);

            Game1.chr_ball.Draw(view, proj);
            if (Game1.accNum > 0)
                Game1.accModels[Game1.accNum - 1].Draw(view, proj);

            // The same boot model is drawn twice, each time with a new world matrix: once shifted
            // 8.1 units left and once 6.1 units right. Both are turned 90 degrees about X and then
            // Y, and placed 17 units down.
            Game1.chr_boot.WorldMatrix = Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(Vector3.Up * -17 + Vector3.Left * 8.1f);
            Game1.chr_boot.Draw(view, proj);

            Game1.chr_boot.WorldMatrix = Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(Vector3.Up * -17 + Vector3.Left * -6.1f);
            Game1.chr_boot.Draw(view, proj);

            // The hands are placed 13.7 units right and 5 units down, with the same two 90-degree
            // turns as the boots.
            Game1.chr_hands.WorldMatrix = Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(Vector3.Right * 13.7f + Vector3.Down * 5);
            Game1.chr_hands.Draw(view, proj);

            SpriteBatch spriteBatch = ((Game1)Game).SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);


            Game1.snapItc.DrawString(spriteBatch, "L-click - next, R-click - previous", new Vector2(50, 50), Color.White);

            spriteBatch.End();
            
            acces.Draw(gameTime);
            eyes.Draw(gameTime);
            mouth.Draw(gameTime);
            color.Draw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Uses absolute bone transforms so that nested meshes inherit their parents' placement.
        /// Every mesh effect must be a BasicEffect, because the foreach casts each one. Lighting
        /// and vertex colour are turned off, so textures show unshaded. This uses the menu's
        /// current view and proj.
        /// </summary>
        void DrawModelNoLight(Model m_model, Matrix world)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model.
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect e in mesh.Effects)
                {
                    e.View = view;
                    e.World = transforms[mesh.ParentBone.Index] * world;
                    e.Projection = proj;

                    e.LightingEnabled = false;
                    e.VertexColorEnabled = false;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Sets culling, depth testing and standard alpha blending. Alpha testing with Greater and
        /// a reference of 0 discards fully transparent texels. Sampler 0 wraps and filters
        /// linearly, and MaxMipLevel 0 allows the most detailed mip level.
        /// </summary>
        private void SetRenderStates()
        {
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
            GraphicsDevice.RenderState.AlphaTestEnable = true;
            GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
            GraphicsDevice.RenderState.ReferenceAlpha = 0;

            GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
            GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0.0f;
            GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;
        }

        /// <summary>
        /// Loads a Texture2D through the game's ContentManager, which caches assets by name.
        /// </summary>
        public Texture2D LoadTexture(string path)
        {
            return Game.Content.Load<Texture2D>(path);
        }
    }
}
