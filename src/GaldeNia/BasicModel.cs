/*
 * Wraps an XNA Model with a world matrix and an optional texture override, and draws it in four
 * ways. The constructors and LoadModel or SetModel supply the model. Only SetModel with a non-null
 * model, or a direct call to MeasureModel, fills in the bounding center, radius and vertex and
 * primitive totals; until then they stay zero. Every draw method copies the absolute bone
 * transforms, writes state onto each mesh's effects, and places each mesh with its bone transform
 * followed by GetWorld(), which derived classes can override. Effect settings are written onto the
 * model's own effects, so they carry over between draws and between the different draw methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaldeNia
{
    public class BasicModel
    {
        Model m_model;
      
        public Model GetModel()
        {
            return m_model;
        }

        /// <summary>
        /// Starts as identity, so a model built with the parameterless or Model-only constructor
        /// draws at its authored bone positions until WorldMatrix is set.
        /// </summary>
        protected Matrix m_matWorld = Matrix.Identity;
        public Matrix WorldMatrix
        {
            get { return m_matWorld; }
            set { m_matWorld = value; }
        }
      
        /// <summary>
        /// Sum over all mesh parts, filled by CalculateNumVerticesAndPrimitiveCount; zero until the
        /// model has been measured.
        /// </summary>
        int m_nNumVertices;
        public int GetNumVertices()
        {
            return m_nNumVertices;
        }

        int m_nPrimitiveCount;   
        public int GetPrimitiveCount() 
        {
            return m_nPrimitiveCount;
        }

        Vector3 m_translate;
        Vector3 m_rotate;
        Vector3 m_scale;
        Texture2D m_texture;
        public Texture2D Texture 
        {
            get
            {
                return m_texture;
            }
            set
            {
                m_texture = value;
            }
        }

        /// <summary>
        /// Absolute bone transforms captured by MeasureModel; the draw methods make their own copy
        /// on each call instead of reading this array.
        /// </summary>
        Matrix[] boneTransforms;
        Vector3 modelCenter;
        float modelRadius;

        public BasicModel()
        {
        }

        public BasicModel(Model m)
        {
            m_model = m;
        }

        /// <summary>
        /// Composes scale, then yaw-pitch-roll rotation (rotate.Y is yaw, rotate.X pitch, rotate.Z
        /// roll, in radians), then translation, because XNA multiplies row vectors left to right.
        /// With no rotation, scale (2,2,2) and translate (0,5,0), a vertex at (1,0,0) ends up at
        /// (2,5,0).
        /// </summary>
        public BasicModel(Model m, Vector3 translate, Vector3 rotate, Vector3 scale)
        {
            m_model = m;
            m_translate = translate;
            m_rotate = rotate;
            m_scale = scale;
            m_matWorld = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotate.Y, rotate.X, rotate.Z) * Matrix.CreateTranslation(translate);
        }

        /// <summary>
        /// Loads through the content manager but does not measure, so center, radius and counts
        /// remain zero after this constructor.
        /// </summary>
        public BasicModel(ContentManager content, string assetName, Vector3 translate, Vector3 rotate, Vector3 scale)
        {
            LoadModel(content, assetName);

            m_translate = translate;
            m_rotate = rotate;
            m_scale = scale;
            m_matWorld = Matrix.CreateScale(scale) * Matrix.CreateFromYawPitchRoll(rotate.Y, rotate.X, rotate.Z) * Matrix.CreateTranslation(translate);   
        }

        /// <summary>
        /// A null model skips measuring, which leaves the previous measurements in place.
        /// </summary>
        public void SetModel(Model model)
        {
            m_model = model;

            if (m_model != null)
                MeasureModel();
        }

        /// <summary>
        /// Calculates total number of vertices and primitive count
        /// </summary>
        protected void CalculateNumVerticesAndPrimitiveCount()
        {
            m_nNumVertices = 0;
            m_nPrimitiveCount = 0;
            // Each part is counted on its own, so two parts of 12 primitives and 8 vertices each
            // give 24 primitives and 16 vertices.
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    m_nPrimitiveCount += part.PrimitiveCount;
                    m_nNumVertices += part.NumVertices;
                }
            }
        }

        public Vector3 GetModelCenter()
        {
            return modelCenter;
        }

        public float GetModelRadius()
        {
            return modelRadius;
        }

        public void MeasureModel()
        {
            // The absolute transforms move each mesh's bounding sphere, which is stored in its
            // bone's local space, into model space.
            boneTransforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            // The center is the plain mean of the mesh sphere centers, with every mesh weighted
            // the same whatever its size.
            modelCenter = Vector3.Zero;

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                BoundingSphere meshBoundingSphere = mesh.BoundingSphere;

                Matrix meshTransform = boneTransforms[mesh.ParentBone.Index];

                Vector3 center = Vector3.Transform(meshBoundingSphere.Center, meshTransform);

                modelCenter += center;
            }

            modelCenter /= m_model.Meshes.Count;

            modelRadius = 0;

            // This second pass needs the finished center. Each mesh contributes its center's
            // distance from it plus its radius scaled by the length of the bone transform's
            // Forward vector. Example: meshes at (0,0,0) and (4,0,0) with radius 1 and identity
            // bones give center (2,0,0) and radius 2 + 1 = 3.
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                BoundingSphere meshBoundingSphere = mesh.BoundingSphere;

                Matrix meshTransform = boneTransforms[mesh.ParentBone.Index];

                Vector3 center = Vector3.Transform(meshBoundingSphere.Center, meshTransform);
                Vector3 forward = meshTransform.Forward;
                float scale = forward.Length();
                float distanceFromCenter = (center - modelCenter).Length() + (meshBoundingSphere.Radius * scale);

                modelRadius = System.Math.Max(modelRadius, distanceFromCenter);
            }

            // The counts are refreshed here, so they are only up to date after measuring.
            CalculateNumVerticesAndPrimitiveCount();
        }

        /// <summary>
        /// Replaces the model without measuring; call MeasureModel afterwards if center, radius or
        /// counts are needed.
        /// </summary>
        public void LoadModel(ContentManager content, string assetName)
        {
            m_model = content.Load<Model>(assetName);
        }                

        /// <summary>
        /// Empty hook for derived classes; nothing in this class calls it.
        /// </summary>
        public virtual void Update() { }

        /// <summary>
        /// Draws the basic model
        /// </summary>
        public void Draw(Matrix view, Matrix projection)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                // The foreach casts every effect to BasicEffect, so a mesh that uses any other
                // effect type throws here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.VertexColorEnabled = false;

                    // EnableDefaultLighting sets up three directional lights. The lines after it
                    // dim all three to a quarter of white and switch off lights 1 and 2, leaving
                    // one light plus 0.5 ambient.
                    effect.EnableDefaultLighting();

                    effect.DirectionalLight0.DiffuseColor = Color.White.ToVector3() / 4.0f;
                    effect.DirectionalLight1.DiffuseColor = Color.White.ToVector3() / 4.0f;
                    effect.DirectionalLight2.DiffuseColor = Color.White.ToVector3() / 4.0f;

                    effect.DirectionalLight1.Enabled = false;
                    effect.DirectionalLight2.Enabled = false;

                    // Light 0 is aimed opposite to light 1's default direction, so the one
                    // remaining light comes from that side.
                    effect.DirectionalLight0.Direction = -effect.DirectionalLight1.Direction;

                    effect.AmbientLightColor = new Vector3(0.5f);
                  
                    effect.Projection = projection;
                    effect.View = view;            

                    // Texture state is only written when a texture is set; with a null m_texture
                    // the effect keeps whatever texture settings it already had.
                    if (m_texture != null) { effect.TextureEnabled = true;  effect.Texture = m_texture; }

                    // The bone transform comes first, then the object world, so mesh offsets
                    // inside the model are scaled, rotated and moved along with the whole model.
                    effect.World = transforms[mesh.ParentBone.Index] * GetWorld();

                    effect.PreferPerPixelLighting = true;
                    // Zero power together with a black specular color removes highlights.
                    effect.SpecularPower = 0;
                    effect.SpecularColor = Color.Black.ToVector3();
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws the basic model
        /// </summary>
        public void DrawBasic(Matrix view, Matrix projection, bool Lighting)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.VertexColorEnabled = false;

                    // EnableDefaultLighting also turns LightingEnabled on, so this flag alone
                    // decides between lit and unlit drawing.
                    if (Lighting) { effect.EnableDefaultLighting(); }
                    if (!Lighting) { effect.LightingEnabled = false; }
                    
                    effect.Projection = projection;
                    effect.View = view;
                    
                    if (m_texture != null) { effect.TextureEnabled = true;  effect.Texture = m_texture; }

                    effect.World = transforms[mesh.ParentBone.Index] * GetWorld();
                    
                    effect.PreferPerPixelLighting = true;
                    effect.SpecularPower = 1;
                }

                mesh.Draw();
            }
        }

        public void DrawWireframe(Matrix view, Matrix projection)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Shows per-vertex colors unlit; a texture that has been set is still applied.
                    effect.VertexColorEnabled = true;
                    effect.LightingEnabled = false;

                    effect.Projection = projection;
                    effect.View = view;

                    
                    if (m_texture != null) { effect.TextureEnabled = true; effect.Texture = m_texture; }

                    effect.World = transforms[mesh.ParentBone.Index] * GetWorld();

                    effect.PreferPerPixelLighting = true;
                    effect.SpecularPower = 128;
                }

                mesh.Draw();
            }
        }

        public void DrawLightMap(Matrix view, Matrix projection)
        {
            Matrix[] transforms = new Matrix[m_model.Bones.Count];
            m_model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m_model.Meshes)
            {
                // Works with any Effect rather than BasicEffect, but needs a technique named
                // Technique1 and World, View and Projection parameters.
                foreach (Effect effect in mesh.Effects)
                {
                    // Culling is turned off on the shared device, and it stays off for anything
                    // drawn after this call.
                    effect.GraphicsDevice.RenderState.CullMode = CullMode.None;
                    effect.CurrentTechnique = effect.Techniques["Technique1"];
                    effect.Begin();

                    effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * GetWorld());
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);

                    effect.End();
                }

                mesh.Draw();
            }
        }

        /// <summary>
        /// Virtual so derived classes can supply a computed world; all four draw methods use it,
        /// while the WorldMatrix property still reads and writes the stored matrix.
        /// </summary>
        public virtual Matrix GetWorld()
        {
            return m_matWorld;        
        }    

    }
}
