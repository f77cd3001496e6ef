// Stand-in for Microsoft XNA Framework 3.1: Effect, its parameters, techniques and passes, and BasicEffect (they keep values, draw nothing).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            // The current technique is a new one that is not in Techniques, whereas XNA starts
            // with the effect's first technique.
            CurrentTechnique = new EffectTechnique();
        }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }
    }

    public sealed class EffectParameter
    {
        object value;

        public void SetValue(float value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }
        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
    }

    // Answers any name: a parameter is made the first time it is asked for.
    public sealed class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        /// <summary>
        /// XNA's collection returns null for an unknown name instead.
        /// </summary>
        public EffectParameter this[string name] =>
            parameters.TryGetValue(name, out EffectParameter p) ? p : parameters[name] = new EffectParameter();
    }

    public sealed class EffectTechnique
    {
        public EffectPassCollection Passes { get; } = new EffectPassCollection();
    }

    public sealed class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        /// <summary>
        /// An unknown name gets a new empty technique here, where XNA returns null.
        /// </summary>
        public EffectTechnique this[string name] =>
            techniques.TryGetValue(name, out EffectTechnique t) ? t : techniques[name] = new EffectTechnique();
    }

    public sealed class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public sealed class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        /// <summary>
        /// Every technique has exactly one pass here, whatever the effect; in XNA the count comes
        /// from the loaded effect.
        /// </summary>
        internal EffectPassCollection() : base(new[] { new EffectPass() }) { }
    }

    public sealed class BasicDirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 DiffuseColor { get; set; }
    }

    public class BasicEffect : Effect
    {
        /// <summary>
        /// Internal and taking one argument, so game code cannot create a BasicEffect here, unlike
        /// XNA 3.1's public constructor taking a GraphicsDevice and an EffectPool.
        /// </summary>
        internal BasicEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 SpecularColor { get; set; } = Vector3.One;
        public float SpecularPower { get; set; } = 16;
        public BasicDirectionalLight DirectionalLight0 { get; } = new BasicDirectionalLight();
        public BasicDirectionalLight DirectionalLight1 { get; } = new BasicDirectionalLight();
        public BasicDirectionalLight DirectionalLight2 { get; } = new BasicDirectionalLight();

        // XNA's standard three-light rig: key, fill and back light.
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            AmbientLightColor = new Vector3(0.0533f, 0.0988f, 0.1820f);
            SetLight(DirectionalLight0, new Vector3(-0.5265f, -0.5736f, -0.6275f), new Vector3(1f, 0.9608f, 0.8078f));
            SetLight(DirectionalLight1, new Vector3(0.7198f, 0.3420f, 0.6040f), new Vector3(0.9647f, 0.7608f, 0.4078f));
            SetLight(DirectionalLight2, new Vector3(0.4545f, -0.7660f, 0.4545f), new Vector3(0.3231f, 0.3608f, 0.3937f));
        }

        static void SetLight(BasicDirectionalLight light, Vector3 direction, Vector3 diffuse)
        {
            light.Enabled = true;
            light.Direction = direction;
            light.DiffuseColor = diffuse;
        }
    }
}
