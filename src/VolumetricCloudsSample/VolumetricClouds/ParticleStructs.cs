#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace VolumetricCloudsSample.VolumetricClouds
{
    //For the cirrus clouds we use this setup of vertex information suited for particles
    public struct VertexParticle
    {
        #region Vertex Structures

        // Vertex declaration
        Vector3 position;
        /// <summary>
        /// Color is packed into 4 bytes, the same size as one float, which is why offsets and sizes
        /// count it as one float.
        /// </summary>
        Color color;

        //Data we are storing: 
        //X = spriteType (value: 0-8 for clouds)
        //Z = size multiplier
        //W = alpha value
        Vector4 data;

        #endregion

        #region Accessors, constructors and constants
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector4 Data
        {
            get { return data; }
            set { data = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public float SpriteType
        {
            get { return data.X; }
            set { data.X = value; }
        }

        public float SpriteSize
        {
            get { return data.Z; }
            set { data.Z = value; }
        }

        public float AlphaValue
        {
            get { return data.W; }
            set { data.W = value; }
        }

        /// <summary>
        /// Data starts at zero, so sprite type, size and alpha are all 0 until they are set.
        /// </summary>
        public VertexParticle(Vector3 position, Color color)
        {
            this.position = position;
            this.color = color;
            this.data = Vector4.Zero;
        }

        /// <summary>
        /// Declares the bytes and element information.
        /// </summary>
        public static int SizeInBytes { get { return sizeof(float) * (3 + 1 + 4); } }
        /// <summary>
        /// Offsets are 0, 12 and 16 and must follow the field order of the struct. Data reaches the
        /// shader as TEXCOORD0.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, sizeof(float) * (3 + 1), VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate , 0)
        };

        #endregion
    }


    //Faster but less capable particle vertex structure, allows for different scales on X and Y sides
    //of a particle

    // Using a TriangleStrip primitive instead of triangle list allows sharing vertices, reducing the total
    // number of vertices to 4 (with a separate index buffer containing 0,1,2,1,2,3)
    // BUT, the particles are then affected by the sides on which they are being rendered to
    public struct ParticleVertex
    {
        #region Vertex Structures

        // Vertex declaration
        Vector3 position;
        /// <summary>
        /// Fields must stay in this order, because the element offsets below assume it.
        /// </summary>
        Vector2 textureCoordinate;
        Color color;

        //Data we are storing: 
        //data.X = spriteType
        //data.Y = spriteSize.X
        //data.Z = spriteSize.Y
        //data.W = alphaValue
        Vector4 extras; //16

        //Data2.X = DistanceFromTop
        Vector4 extras2; //32

        #endregion

        #region Accessors, constructors and constants
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 TextureCoordinate
        {
            get { return textureCoordinate; }
            set { textureCoordinate = value; }
        }

        public Vector4 Data
        {
            get { return extras; }
            set { extras = value; }
        }

        public Vector4 Data2
        {
            get { return extras2; }
            set { extras2 = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public float DistanceFromTop
        {
            get { return extras2.X; }
            set { extras2.X = value; }
        }

        public float SpriteType
        {
            get { return extras.X; }
            set { extras.X = value; }
        }

        public float SpriteSizeX
        {
            get { return extras.Y; }
            set { extras.Y = value; }
        }

        public float SpriteSizeY
        {
            get { return extras.Z; }
            set { extras.Z = value; }
        }

        public float AlphaValue
        {
            get { return extras.W; }
            set { extras.W = value; }
        }

        /// <summary>
        /// Both extra vectors start at zero. Sprite type, sizes, alpha and distance have to be set
        /// through the properties after construction.
        /// </summary>
        public ParticleVertex(Vector3 Position, Vector2 TextureCoordinate, Vector2 XYScale, Color Color)
        {
            position = Position;
            textureCoordinate = TextureCoordinate;
            extras = Vector4.Zero;
            extras2 = Vector4.Zero;
            color = Color;
        }

        /// <summary>
        /// Declares the bytes and element information.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 1),
            new VertexElement(0, sizeof(float) * 10, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position , 2)
        };
        
        /// <summary>
        /// (3 + 2 + 1 + 4 + 4) × 4 = 56 bytes. This must match the last offset, 40, plus 16.
        /// </summary>
        public static int SizeInBytes = (3 + 2 + 1 + 4 + 4) * sizeof(float);
        #endregion
    }

}
