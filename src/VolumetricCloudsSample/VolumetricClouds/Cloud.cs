using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VolumetricCloudsSample.VolumetricClouds
{
    /// <summary>
    /// One cloud: a number of sprites scattered at random inside a box around myPosition.
    /// </summary>
    public class Cloud
    {
        static Random random = new Random();

        public float particleScale = 1;
        public Vector3 myPosition = Vector3.Zero;
        public Color CloudColor = Color.White;
        public Color boxColor = Color.White;

        internal BoundingBox bounds;
        internal Vector3[] positions;
        internal int[] sprites;
        internal float[] sizes;

        /// <summary>
        /// Each particle gets a random place in bounds (relative to myPosition), one of the given
        /// sprite indices of the cloud texture and a size of 0.5 to 1 times particleScale.
        /// </summary>
        public Cloud(Game game, int particleCount, BoundingBox bounds, params int[] spriteTypes)
        {
            this.bounds = bounds;
            positions = new Vector3[particleCount];
            sprites = new int[particleCount];
            sizes = new float[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                positions[i] = new Vector3(
                    MathHelper.Lerp(bounds.Min.X, bounds.Max.X, (float)random.NextDouble()),
                    MathHelper.Lerp(bounds.Min.Y, bounds.Max.Y, (float)random.NextDouble()),
                    MathHelper.Lerp(bounds.Min.Z, bounds.Max.Z, (float)random.NextDouble()));
                sprites[i] = spriteTypes[random.Next(spriteTypes.Length)];
                sizes[i] = MathHelper.Lerp(0.5f, 1, (float)random.NextDouble());
            }
        }
    }
}
