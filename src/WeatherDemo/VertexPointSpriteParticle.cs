/*
 * Point-sprite particle vertex with a position, a per-vertex point size and a two-float random
 * value. It is packed as 6 floats in stream 0, with offsets that follow the field order.
 */
namespace WeatherDemo
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public struct VertexPointSpriteParticle
    {
        public Vector3 Position;
        public float Size;
        public Vector2 Rand;

        public VertexPointSpriteParticle(Vector3 position, float size, Vector2 rand)
        {
            Position = position;
            Size = size;
            Rand = rand;
        }

        /// <summary>
        /// 6 floats at 4 bytes each give 24 bytes per vertex.
        /// </summary>
        public static int SizeInBytes = (3 + 1 + 2) * sizeof(float);

        /// <summary>
        /// Size uses the PointSize usage at byte 12, so each sprite can have its own size. Rand is
        /// exposed as TEXCOORD0 at byte 16.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, 0*sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement( 0, 3*sizeof(float), VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0),

            new VertexElement( 0, 4*sizeof(float), VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
