/*
 * Custom billboard vertex holding position, normal, colour as a Vector3, texture coordinates and a
 * 2D scale, packed as 13 floats in stream 0. The offsets in VertexElements must follow the field
 * order, and SizeInBytes must match, or a vertex declaration built from them reads the buffer
 * wrongly.
 */
namespace WeatherDemo
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public struct VertexBillboard
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Color;
        public Vector2 TexCoords;
        public Vector2 Scale;

        public VertexBillboard(Vector3 position, Vector3 normal, Vector3 color, Vector2 texCoords, Vector2 scale)
        {
            Position = position;
            Normal = normal;
            Color = color;
            TexCoords = texCoords;
            Scale = scale;
        }

        /// <summary>
        /// 13 floats at 4 bytes each give 52 bytes per vertex.
        /// </summary>
        public static int SizeInBytes = (3 + 3 + 3 + 2 + 2) * sizeof(float);

        /// <summary>
        /// Offsets count whole floats, so 9 floats after the colour gives byte 36. Scale travels as
        /// a second texture coordinate (usage index 1) at byte 44, which a shader reads as
        /// TEXCOORD1.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, 0*sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement( 0, 3*sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement( 0, 6*sizeof(float), VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Color, 0),

            new VertexElement( 0, 9*sizeof(float), VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement( 0, 11*sizeof(float), VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
        };
    }
}
