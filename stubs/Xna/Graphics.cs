// Stand-in for Microsoft XNA Framework 3.1: the graphics device, its states, textures and render targets (draws nothing).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend { Zero, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor }
    public enum BlendFunction { Add, Subtract, ReverseSubtract, Min, Max }
    [Flags] public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum CompareFunction { Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum DepthFormat { Unknown, Depth16, Depth24, Depth24Stencil8 }
    public enum DeviceType { Hardware, Reference, NullReference }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum MultiSampleType
    {
        None, NonMaskable, TwoSamples, ThreeSamples, FourSamples, FiveSamples, SixSamples, SevenSamples, EightSamples,
        NineSamples, TenSamples, ElevenSamples, TwelveSamples, ThirteenSamples, FourteenSamples, FifteenSamples, SixteenSamples
    }
    public enum PrimitiveType { PointList = 1, LineList = 2, TriangleList = 4, TriangleStrip = 5 }
    public enum SurfaceFormat { Color }
    public enum TextureAddressMode { Wrap, Mirror, Clamp }
    public enum TextureFilter { None, Point, Linear }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, Color, TextureCoordinate, PointSize }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; internal set; }
        /// <summary>
        /// Frees nothing in this stub, whereas XNA's Dispose releases the resource's memory on the
        /// device.
        /// </summary>
        public void Dispose() { }
    }

    public class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public SurfaceFormat Format { get; internal set; }
    }

    public sealed class GraphicsAdapter
    {
        GraphicsAdapter() { }

        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();

        public DisplayMode CurrentDisplayMode
        {
            get
            {
                // Takes the primary screen's size from Windows Forms and always reports
                // SurfaceFormat.Color; XNA asks the adapter for its current mode and format.
                System.Drawing.Rectangle b = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                return new DisplayMode { Width = b.Width, Height = b.Height, Format = SurfaceFormat.Color };
            }
        }

        // Draws nothing, so it multisamples nothing.
        public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen, MultiSampleType sampleType)
        {
            return sampleType == MultiSampleType.None;
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public bool IsFullScreen { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }
        public float AspectRatio => Height == 0 ? 0 : (float)Width / Height;
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public bool DepthBufferEnable { get; set; } = true;
        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public bool SeparateAlphaBlendEnabled { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;
        public int ReferenceAlpha { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; } = TextureAddressMode.Wrap;
        public TextureAddressMode AddressV { get; set; } = TextureAddressMode.Wrap;
        public TextureFilter MagFilter { get; set; } = TextureFilter.Point;
        public TextureFilter MinFilter { get; set; } = TextureFilter.Point;
        public TextureFilter MipFilter { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
        public int MaxMipLevel { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        readonly SamplerState[] states = new SamplerState[16];

        public SamplerState this[int index] => states[index] ?? (states[index] = new SamplerState());
    }

    public class GraphicsDevice : IDisposable
    {
        readonly RenderTarget[] renderTargets = new RenderTarget[4];

        /// <summary>
        /// The adapter, device type and window handle are ignored and no device is created, unlike
        /// XNA; only the parameters are kept, and Reset sizes the viewport and depth buffer from
        /// them.
        /// </summary>
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Reset();
        }

        public PresentationParameters PresentationParameters { get; }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; } = new RenderState();
        public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void Reset()
        {
            PresentationParameters p = PresentationParameters;
            Viewport = new Viewport { Width = p.BackBufferWidth, Height = p.BackBufferHeight, MaxDepth = 1 };
            DepthStencilBuffer = new DepthStencilBuffer(this, p.BackBufferWidth, p.BackBufferHeight, p.AutoDepthStencilFormat, p.MultiSampleType, p.MultiSampleQuality);
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
            if (renderTargetIndex == 0)
                Viewport = renderTarget == null
                    ? new Viewport { Width = PresentationParameters.BackBufferWidth, Height = PresentationParameters.BackBufferHeight, MaxDepth = 1 }
                    : new Viewport { Width = renderTarget.Width, Height = renderTarget.Height, MaxDepth = 1 };
        }

        /// <summary>
        /// Clearing, drawing, resolving and presenting do nothing in this stub, while XNA carries
        /// each out on the device.
        /// </summary>
        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        public void Present() { }
        public void Dispose() { }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; }
        public int Height { get; }
        public DepthFormat Format { get; }
    }

    public abstract class Texture : GraphicsResource { }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height) { }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public class RenderTarget2D : RenderTarget
    {
        readonly Texture2D texture;

        /// <summary>
        /// numberLevels and format are ignored here. GetTexture gives back the same empty texture
        /// on every call, whereas in XNA it holds what was drawn into the target once another
        /// target has been set.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            texture = new Texture2D(graphicsDevice, width, height);
        }

        public Texture2D GetTexture() => texture;
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream { get; }
        public short Offset { get; }
        public VertexElementFormat VertexElementFormat { get; }
        public VertexElementMethod VertexElementMethod { get; }
        public VertexElementUsage VertexElementUsage { get; }
        public byte UsageIndex { get; }
    }

    public class VertexDeclaration : GraphicsResource
    {
        readonly VertexElement[] elements;

        /// <summary>
        /// The elements are stored but nothing reads them; in XNA the declaration tells the device
        /// how to read each vertex.
        /// </summary>
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            GraphicsDevice = graphicsDevice;
            this.elements = elements;
        }
    }

    static class BufferData
    {
        internal static byte[] Bytes(Array data, int sizeInBytes)
        {
            byte[] bytes = new byte[sizeInBytes];
            Buffer.BlockCopy(data, 0, bytes, 0, sizeInBytes);
            return bytes;
        }

        internal static void Copy<T>(byte[] bytes, T[] data) where T : struct
        {
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(bytes, 0, h.AddrOfPinnedObject(), Math.Min(bytes.Length, data.Length * Marshal.SizeOf(typeof(T)))); }
            finally { h.Free(); }
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        readonly byte[] bytes;

        /// <summary>
        /// Built only inside this assembly from a float array, unlike XNA's VertexBuffer, which is
        /// created from a device, a size and a usage and then filled through SetData.
        /// </summary>
        internal VertexBuffer(float[] data) { bytes = BufferData.Bytes(data, data.Length * 4); }

        public int SizeInBytes => bytes.Length;
        public void GetData<T>(T[] data) where T : struct => BufferData.Copy(bytes, data);
    }

    public class IndexBuffer : GraphicsResource
    {
        readonly byte[] bytes;

        internal IndexBuffer(short[] data) { bytes = BufferData.Bytes(data, data.Length * 2); }

        public int SizeInBytes => bytes.Length;
        /// <summary>
        /// Always sixteen bits, because this stub builds index buffers only from short arrays; XNA
        /// reports the size the buffer was created with.
        /// </summary>
        public IndexElementSize IndexElementSize => IndexElementSize.SixteenBits;
        public void GetData<T>(T[] data) where T : struct => BufferData.Copy(bytes, data);
    }
}
