/*
 * Simulates precipitation as a fixed set of positions inside a box centred on
 * Soldavia.Game1.camPos. BuildWeather picks the box, drop count, per-update fall vector and sprite
 * scale for a climate, then scatters the drops. Update shifts every drop by the fall vector and
 * wraps it back into the box, which has moved with the camera. Draw builds point-sprite flakes or
 * six-vertex rain streaks from the current positions. Nothing moves or draws until Active is set,
 * and Snowing picks only the drawing style, independently of the climate that built the drops.
 */
namespace WeatherDemo
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Polar gives slow drifting snow, Tropical dense fast rain.
    /// </summary>
    public enum Climate
    {
        Polar,
        Tropical
    }

    /// <summary>
    /// Rain or snow in a box that follows the camera. Drops fall every update and come back on the
    /// other side when they leave the box. Snow is drawn as point sprites, rain as streaks.
    /// </summary>
    public class Weather
    {
        static Random random = new Random();
        static readonly Vector2[] corners =
        {
            new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1),
            new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1)
        };

        Game game;
        Effect effect;
        Texture2D rainTexture, snowTexture;
        VertexDeclaration rainDeclaration, snowDeclaration;

        Box box;
        /// <summary>
        /// This is added to each drop once per Update call and is not scaled by elapsed time.
        /// </summary>
        Vector3 fall;
        /// <summary>
        /// X is the flake size; rain passes the whole vector as the streak's scale.
        /// </summary>
        Vector2 dropScale;
        Vector3[] drops = new Vector3[0];
        /// <summary>
        /// Two random values in [0, 1) per drop, handed to its flake.
        /// </summary>
        Vector2[] rands;
        VertexPointSpriteParticle[] flakes;
        VertexBillboard[] streaks;

        public bool Active { get; set; }
        public bool Snowing { get; set; }

        /// <summary>
        /// Built in Game1.Initialize, once the device exists.
        /// </summary>
        public Weather(Game game)
        {
            this.game = game;
            effect = game.Content.Load<Effect>("Weather/Weather");
            rainTexture = game.Content.Load<Texture2D>("Weather/Rain");
            snowTexture = game.Content.Load<Texture2D>("Weather/Snow");
            rainDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexBillboard.VertexElements);
            snowDeclaration = new VertexDeclaration(game.GraphicsDevice, VertexPointSpriteParticle.VertexElements);
        }

        /// <summary>
        /// Replaces the drops with a new set for the climate: box size, density, fall per update and size.
        /// </summary>
        public void BuildWeather(Climate climate)
        {
            float density;
            if (climate == Climate.Polar)
            {
                box = new Box(Vector3.Zero, 300, 600, 600);
                density = 2e-5f;
                fall = new Vector3(0.3f, -0.8f, 0.1f);
                dropScale = new Vector2(3, 3);
            }
            else
            {
                box = new Box(Vector3.Zero, 300, 400, 400);
                density = 8e-5f;
                fall = new Vector3(0.5f, -8, 0);
                dropScale = new Vector2(0.3f, 8);
            }

            // The count is truncated toward zero. The tropical density gives four times as many
            // drops per unit volume as the polar one.
            int count = (int)(box.Volume() * density);
            drops = new Vector3[count];
            rands = new Vector2[count];
            flakes = new VertexPointSpriteParticle[count];
            // Both vertex arrays are sized here whichever climate is built, so Draw can use either
            // style.
            streaks = new VertexBillboard[count * 6];
            // Origin is the minimum corner, placed so that the camera sits at the centre of the
            // box.
            box.Origin = Soldavia.Game1.camPos - new Vector3(box.W, box.H, box.L) / 2;
            for (int i = 0; i < count; i++)
            {
                drops[i] = box.Origin + new Vector3(box.W * (float)random.NextDouble(), box.H * (float)random.NextDouble(), box.L * (float)random.NextDouble());
                rands[i] = new Vector2((float)random.NextDouble(), (float)random.NextDouble());
            }
        }

        /// <summary>
        /// Moves the box to the camera and the drops by one step (60 per second).
        /// </summary>
        public void Update()
        {
            if (!Active)
                return;

            // The box follows the camera first, so the wrapping below returns drops left outside
            // into the new box on its far side.
            box.Origin = Soldavia.Game1.camPos - new Vector3(box.W, box.H, box.L) / 2;
            for (int i = 0; i < drops.Length; i++)
            {
                Vector3 p = drops[i] + fall;
                p.X = Wrap(p.X, box.Origin.X, box.W);
                p.Y = Wrap(p.Y, box.Origin.Y, box.H);
                p.Z = Wrap(p.Z, box.Origin.Z, box.L);
                drops[i] = p;
            }
        }

        static float Wrap(float value, float min, float size)
        {
            // This maps value into [min, min + size). With min 0 and size 300, 305 becomes 5, and
            // -2 becomes -2 - 300 * floor(-2/300) = 298. Because the mapping is periodic, a drop
            // several box widths away still lands inside.
            return value - size * (float)Math.Floor((value - min) / size);
        }

        public void Draw(float timeMilliseconds)
        {
            // drops stays empty until BuildWeather runs, so this also covers a Weather that was
            // never built.
            if (!Active || drops.Length == 0)
                return;

            GraphicsDevice device = game.GraphicsDevice;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            effect.Parameters["View"].SetValue(Soldavia.Game1.view);
            effect.Parameters["Projection"].SetValue(Soldavia.Game1.projection);
            // Seconds within the hour, so the float keeps its precision.
            effect.Parameters["Time"].SetValue(timeMilliseconds % 3600000f / 1000f);

            if (Snowing)
            {
                // Each flake takes its size from dropScale.X and gets the drop's random pair.
                for (int i = 0; i < drops.Length; i++)
                    flakes[i] = new VertexPointSpriteParticle(drops[i], dropScale.X, rands[i]);
                DrawVertices("Snow", snowTexture, snowDeclaration, PrimitiveType.PointList, flakes, drops.Length);
            }
            else
            {
                // Every streak lies along the normalized fall vector, for example (0.5, -8, 0) for
                // tropical rain.
                Vector3 direction = Vector3.Normalize(fall);
                Vector3 color = Color.White.ToVector3();
                for (int i = 0; i < drops.Length; i++)
                    for (int c = 0; c < 6; c++)
                        streaks[i * 6 + c] = new VertexBillboard(drops[i], direction, color, corners[c], dropScale);
                // Each drop is two triangles, so the primitive count is drops.Length * 2.
                DrawVertices("Rain", rainTexture, rainDeclaration, PrimitiveType.TriangleList, streaks, drops.Length * 2);
            }
        }

        void DrawVertices<T>(string technique, Texture2D texture, VertexDeclaration declaration, PrimitiveType type, T[] vertices, int primitiveCount) where T : struct
        {
            GraphicsDevice device = game.GraphicsDevice;
            // The texture, technique and declaration are set before Begin so that they apply to
            // the passes that follow.
            effect.Parameters["Texture"].SetValue(texture);
            effect.CurrentTechnique = effect.Techniques[technique];
            device.VertexDeclaration = declaration;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives(type, vertices, 0, primitiveCount);
                pass.End();
            }
            effect.End();
        }
    }
}
