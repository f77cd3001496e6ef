/*
 * Draws cloud particles as alpha-blended sprites. AddCloud flattens each cloud into one entry per
 * particle position. Draw turns those entries into world positions under the accumulated rotation
 * and sorts them by distance from the camera taken from Game1.view_static. It then fills six
 * billboard vertices or one point sprite per particle, in that sorted order. The entry lists and
 * vertex arrays persist across frames and are only reallocated when the particle count changes.
 * LoadContent has to run before Draw so that the texture, effect and declarations exist.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VolumetricCloudsSample.VolumetricClouds
{
    /// <summary>
    /// Draws the clouds as a sky around the player (Game1.view_static), sorted back to front and
    /// turned as a whole by Rotate.
    /// </summary>
    public class CloudManager : DrawableGameComponent
    {
        /// <summary>
        /// BillboardOnly draws every particle as a quad; MixedBBAndPS draws the far ones as point sprites.
        /// </summary>
        public enum SpriteType
        {
            MixedBBAndPS,
            BillboardOnly
        }

        /// <summary>
        /// Squared distance beyond which MixedBBAndPS uses point sprites.
        /// </summary>
        const float PointSpriteDistance = 500 * 500;

        /// <summary>
        /// Two triangles, (0,0),(1,0),(1,1) and (0,0),(1,1),(0,1), cover the unit square, so each
        /// billboard takes six vertices.
        /// </summary>
        static readonly Vector2[] corners =
        {
            new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1),
            new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1)
        };

        public SpriteType spriteType = SpriteType.BillboardOnly;

        /// <summary>
        /// Hour of the day; the clouds are dimmed outside 7 to 17.
        /// </summary>
        public int tod = 12;

        /// <summary>
        /// These are parallel lists: entry n is particle particleIndices[n] of cloud
        /// particleClouds[n]. A cloud with three positions therefore appears three times.
        /// </summary>
        List<Cloud> particleClouds = new List<Cloud>();
        List<int> particleIndices = new List<int>();
        List<distData> sorted = new List<distData>();
        /// <summary>
        /// This one instance both measures distances and serves as the comparer for sorted.
        /// </summary>
        distData sorter = new distData();
        Matrix rotation = Matrix.Identity;

        Texture2D cloudTexture;
        Effect cloudEffect;
        VertexDeclaration billboardDeclaration, pointDeclaration;
        /// <summary>
        /// These stay empty until the first Draw sizes them from the particle count.
        /// </summary>
        ParticleVertex[] billboards = new ParticleVertex[0];
        VertexParticle[] points = new VertexParticle[0];
        Vector3[] world = new Vector3[0];

        public CloudManager(Game game)
            : base(game)
        { }

        public void AddClouds(params Cloud[] newClouds)
        {
            foreach (Cloud cloud in newClouds)
                AddCloud(cloud);
        }

        public void AddCloud(Cloud cloud)
        {
            // Adding the same cloud twice registers its particles twice, and nothing ever removes
            // entries.
            for (int i = 0; i < cloud.positions.Length; i++)
            {
                particleClouds.Add(cloud);
                particleIndices.Add(i);
            }
        }

        /// <summary>
        /// Turns the whole cloud field by angle radians about axis; applied at draw time.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            // Rotations accumulate and are never reset. With XNA's row vectors, the new rotation
            // applies after the ones already held.
            rotation *= Matrix.CreateFromAxisAngle(axis, angle);
        }

        protected override void LoadContent()
        {
            cloudTexture = Game.Content.Load<Texture2D>("Clouds/CloudSprites");
            cloudEffect = Game.Content.Load<Effect>("Clouds/Clouds");
            billboardDeclaration = new VertexDeclaration(GraphicsDevice, ParticleVertex.VertexElements);
            pointDeclaration = new VertexDeclaration(GraphicsDevice, VertexParticle.VertexElements);
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            int total = particleClouds.Count;
            // The arrays are resized only when the particle count changes. A billboard needs six
            // vertices and a point sprite one, so these sizes fit however the particles are split
            // between the two forms.
            if (billboards.Length != total * 6)
            {
                billboards = new ParticleVertex[total * 6];
                points = new VertexParticle[total];
                world = new Vector3[total];
            }

            Matrix view = Soldavia.Game1.view_static;
            // The inverse of the view matrix is the camera's world transform, so its translation
            // is the eye position.
            Vector3 eye = Matrix.Invert(view).Translation;

            sorted.Clear();
            for (int n = 0; n < total; n++)
            {
                Cloud cloud = particleClouds[n];
                // The rotation turns the cloud position plus the particle offset about the world
                // origin, so the whole field moves as one.
                world[n] = Vector3.Transform(cloud.myPosition + cloud.positions[particleIndices[n]], rotation);
                sorted.Add(new distData(n, sorter.Distance(eye, world[n])));
            }
            // The loop below writes billboards and points in exactly this order, and the alpha
            // blending depends on it.
            sorted.Sort(sorter);

            int billboardCount = 0, pointCount = 0;
            foreach (distData d in sorted)
            {
                Cloud cloud = particleClouds[d.idx];
                int i = particleIndices[d.idx];
                float size = cloud.particleScale * cloud.sizes[i];
                // In MixedBBAndPS, a particle whose distance value exceeds PointSpriteDistance
                // becomes a point sprite. Every other particle, and every particle in
                // BillboardOnly, becomes a billboard.
                if (spriteType == SpriteType.MixedBBAndPS && d.dist > PointSpriteDistance)
                {
                    VertexParticle point = new VertexParticle(world[d.idx], cloud.CloudColor);
                    point.SpriteType = cloud.sprites[i];
                    point.SpriteSize = size;
                    point.AlphaValue = 1;
                    points[pointCount++] = point;
                    continue;
                }
                // This is the fraction of the bounds height measured down from the top, using the
                // unrotated offset. For example, Max.Y 100, Min.Y 0 and offset Y 25 give 0.75.
                float fromTop = (cloud.bounds.Max.Y - cloud.positions[i].Y) / (cloud.bounds.Max.Y - cloud.bounds.Min.Y);
                for (int c = 0; c < 6; c++)
                {
                    ParticleVertex vertex = new ParticleVertex(world[d.idx], corners[c], new Vector2(size, size), cloud.CloudColor);
                    vertex.SpriteType = cloud.sprites[i];
                    vertex.SpriteSizeX = size;
                    vertex.SpriteSizeY = size;
                    vertex.AlphaValue = 1;
                    vertex.DistanceFromTop = fromTop;
                    billboards[billboardCount++] = vertex;
                }
            }

            GraphicsDevice device = GraphicsDevice;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            cloudEffect.Parameters["View"].SetValue(view);
            cloudEffect.Parameters["Projection"].SetValue(Soldavia.Game1.projection);
            cloudEffect.Parameters["Texture"].SetValue(cloudTexture);
            // Hours 7 through 17 inclusive give full brightness, so 6 or 18 give 0.35.
            cloudEffect.Parameters["Brightness"].SetValue(tod >= 7 && tod <= 17 ? 1f : 0.35f);
            // The point sprites are the farthest, so they go first.
            if (pointCount > 0)
                DrawVertices("PointSprite", pointDeclaration, PrimitiveType.PointList, points, pointCount);
            // Six vertices per billboard make two triangles, so the triangle count is
            // billboardCount / 3. Four billboards give 24 vertices and 8 triangles.
            if (billboardCount > 0)
                DrawVertices("Billboard", billboardDeclaration, PrimitiveType.TriangleList, billboards, billboardCount / 3);
            base.Draw(gameTime);
        }

        void DrawVertices<T>(string technique, VertexDeclaration declaration, PrimitiveType type, T[] vertices, int primitiveCount) where T : struct
        {
            GraphicsDevice.VertexDeclaration = declaration;
            // The technique and declaration are set before Begin so that the passes use them.
            cloudEffect.CurrentTechnique = cloudEffect.Techniques[technique];
            cloudEffect.Begin();
            foreach (EffectPass pass in cloudEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                GraphicsDevice.DrawUserPrimitives(type, vertices, 0, primitiveCount);
                pass.End();
            }
            cloudEffect.End();
        }
    }
}
