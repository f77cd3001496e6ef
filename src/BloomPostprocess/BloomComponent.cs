/*
 * Applies a glow to the finished frame in four full-screen passes. It copies the back buffer into
 * resolveTarget and extracts the bright areas into renderTarget1. It then blurs them horizontally
 * into renderTarget2 and vertically back into renderTarget1, and finally combines that blur with
 * the copied scene onto the back buffer. LoadContent must run before Draw, because it creates the
 * effects and targets and leaves width and height at half the back-buffer size for all the
 * intermediate passes. Settings is read afresh on every Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    /// <summary>
    /// Post-process drawn after the scene: takes the back buffer, keeps its bright parts, blurs
    /// them in two passes and lays them back over the scene.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        SpriteBatch spriteBatch;

        Effect bloomExtractEffect;
        Effect gaussianBlurEffect;
        Effect bloomCombineEffect;

        ResolveTexture2D resolveTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;
        int width, height;

        /// <summary>
        /// The first preset is used until Settings is assigned. The setter stores any value as
        /// given, and the next Draw reads its fields.
        /// </summary>
        BloomSettings settings = BloomSettings.PresetSettings[0];

        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public BloomComponent(Game game)
            : base(game)
        { }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Effect>("BloomExtract");
            gaussianBlurEffect = Game.Content.Load<Effect>("GaussianBlur");
            bloomCombineEffect = Game.Content.Load<Effect>("BloomCombine");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            width = pp.BackBufferWidth;
            height = pp.BackBufferHeight;
            // This target has the full back-buffer size and format, because ResolveBackBuffer
            // copies the whole back buffer into it.
            resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, pp.BackBufferFormat);

            // The bright parts are blurred at half size, which is cheaper and blurs further.
            width /= 2;
            // Halving uses integer division: a 1280x720 back buffer gives 640x360 targets, and an
            // odd width such as 801 gives 400. From here on, width and height hold these halved
            // values for DrawQuad and TexelStep.
            height /= 2;
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, 1, pp.BackBufferFormat);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, 1, pp.BackBufferFormat);
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw has to run after the scene is drawn this frame, because this copies whatever
            // the back buffer holds now. The copy feeds the extract pass and later becomes
            // BaseTexture of the combine pass.
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);
            // Drawing the full-size copy into the half-size rectangle also downsamples it.
            DrawQuad(resolveTarget, renderTarget1, bloomExtractEffect);

            gaussianBlurEffect.Parameters["BlurAmount"].SetValue(settings.BlurAmount);
            // TexelStep is one texel of the half-size target, so with width 640 the step is
            // (1/640, 0) and this pass samples along rows. The next pass uses (0, 1/height) for
            // columns. It reads renderTarget2 and writes back into renderTarget1, so the fully
            // blurred image ends up in renderTarget1.
            gaussianBlurEffect.Parameters["TexelStep"].SetValue(new Vector2(1.0f / width, 0));
            DrawQuad(renderTarget1.GetTexture(), renderTarget2, gaussianBlurEffect);
            gaussianBlurEffect.Parameters["TexelStep"].SetValue(new Vector2(0, 1.0f / height));
            DrawQuad(renderTarget2.GetTexture(), renderTarget1, gaussianBlurEffect);

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            // This is set before DrawQuad calls effect.Begin, so the combine pass sees the scene
            // copy.
            parameters["BaseTexture"].SetValue(resolveTarget);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // No render target is set here, because the previous DrawQuad reset target 0 to null.
            // This pass therefore draws on the back buffer at full size, stretching the half-size
            // blur back up.
            DrawQuad(renderTarget1.GetTexture(), pp.BackBufferWidth, pp.BackBufferHeight, bloomCombineEffect);
            base.Draw(gameTime);
        }

        void DrawQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            // This overload draws with the halved width and height fields, so it only fits the
            // half-size targets.
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            DrawQuad(texture, width, height, effect);
            // Resetting to null switches back to the back buffer, which lets the next pass read
            // renderTarget.GetTexture().
            GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Draws texture over the whole target through the given effect.
        /// </summary>
        void DrawQuad(Texture2D texture, int w, int h, Effect effect)
        {
            // Immediate sort mode sends each sprite at once, so the Draw below runs inside the
            // effect pass begun afterwards and uses that pass's shader. Blend mode None overwrites
            // the target, and SaveState restores the device states at End.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                spriteBatch.Draw(texture, new Rectangle(0, 0, w, h), Color.White);
                pass.End();
            }
            effect.End();
            spriteBatch.End();
        }
    }
}
