// Stand-in for Microsoft XNA Framework 3.1: Model, its bones, meshes and parts, read from a DirectX .x text file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent) { Name = name; Index = index; Parent = parent; }

        public string Name { get; }
        public int Index { get; }
        public ModelBone Parent { get; }
        public Matrix Transform { get; set; } = Matrix.Identity;
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list) : base(list) { }
    }

    public sealed class ModelMeshPart
    {
        public Effect Effect { get; set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere sphere, VertexBuffer vertices, IndexBuffer indices, ModelMeshPart part)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = sphere;
            VertexBuffer = vertices;
            IndexBuffer = indices;
            MeshParts = new ModelMeshPartCollection(new[] { part });
        }

        public string Name { get; }
        public ModelBone ParentBone { get; }
        public BoundingSphere BoundingSphere { get; }
        public VertexBuffer VertexBuffer { get; }
        public IndexBuffer IndexBuffer { get; }
        public ModelMeshPartCollection MeshParts { get; }
        public ModelEffectCollection Effects => new ModelEffectCollection(MeshParts.Select(p => p.Effect).Distinct().ToList());

        public void Draw() { }
    }

    public sealed class Model
    {
        internal Model(List<ModelBone> bones, List<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; }
        public ModelMeshCollection Meshes { get; }
        public ModelBone Root => Bones[0];

        // Bones are listed parents first, so each parent's absolute transform is ready before its children.
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
        }
    }

    // Reads the text form of a DirectX .x file: Frames become bones (under an unnamed root), Meshes become meshes.
    sealed class XFileReader
    {
        readonly List<string> tokens = new List<string>();
        readonly List<ModelBone> bones = new List<ModelBone>();
        readonly List<ModelMesh> meshes = new List<ModelMesh>();
        readonly GraphicsDevice device;
        int pos;

        XFileReader(string text, GraphicsDevice device)
        {
            this.device = device;
            Tokenize(text);
        }

        internal static Model Read(string text, GraphicsDevice device)
        {
            XFileReader r = new XFileReader(text, device);
            ModelBone root = r.AddBone(null, null);
            while (r.pos < r.tokens.Count)
                r.Block(root);
            return new Model(r.bones, r.meshes);
        }

        void Tokenize(string text)
        {
            if (text.StartsWith("xof"))
                text = text.Substring(text.IndexOf('\n') + 1);
            StringBuilder word = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool comment = c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/');
                if (comment || char.IsWhiteSpace(c) || c == '{' || c == '}' || c == ',' || c == ';' || c == '"')
                {
                    if (word.Length > 0) { tokens.Add(word.ToString()); word.Clear(); }
                    if (comment)
                        while (i < text.Length && text[i] != '\n') i++;
                    else if (c == '"')
                    {
                        int end = text.IndexOf('"', i + 1);
                        tokens.Add(text.Substring(i, end - i + 1));
                        i = end;
                    }
                    else if (!char.IsWhiteSpace(c))
                        tokens.Add(c.ToString());
                }
                else
                    word.Append(c);
            }
            if (word.Length > 0) tokens.Add(word.ToString());
        }

        ModelBone AddBone(string name, ModelBone parent)
        {
            ModelBone bone = new ModelBone(name, bones.Count, parent);
            bones.Add(bone);
            return bone;
        }

        float Number()
        {
            while (tokens[pos] == "," || tokens[pos] == ";") pos++;
            return float.Parse(tokens[pos++], CultureInfo.InvariantCulture);
        }

        // Skips to the '}' closing the block whose '{' has been read.
        void SkipBlock()
        {
            for (int depth = 1; depth > 0; pos++)
                if (tokens[pos] == "{") depth++;
                else if (tokens[pos] == "}") depth--;
        }

        // One item at the current position inside a frame (or at the top): a block, or a stray token.
        void Block(ModelBone frame)
        {
            string type = tokens[pos++];
            if (type == "}" || type == "," || type == ";")
                return;
            string name = null;
            if (type != "{")
            {
                if (tokens[pos] != "{")
                    name = tokens[pos++];
                pos++;
            }
            if (type == "Frame")
            {
                ModelBone bone = AddBone(name, frame);
                while (tokens[pos] != "}")
                    Block(bone);
                pos++;
                return;
            }
            if (type == "FrameTransformMatrix")
            {
                float[] m = new float[16];
                for (int i = 0; i < 16; i++) m[i] = Number();
                frame.Transform = new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
            }
            else if (type == "Mesh")
                Mesh(name ?? frame.Name, frame);
            SkipBlock();
        }

        void Mesh(string name, ModelBone bone)
        {
            int vertexCount = (int)Number();
            float[] positions = new float[vertexCount * 3];
            for (int i = 0; i < positions.Length; i++) positions[i] = Number();
            int faceCount = (int)Number();
            List<short> indices = new List<short>();
            for (int f = 0; f < faceCount; f++)
            {
                int n = (int)Number();
                int[] face = new int[n];
                for (int i = 0; i < n; i++) face[i] = (int)Number();
                for (int i = 1; i + 1 < n; i++)
                {
                    indices.Add((short)face[0]);
                    indices.Add((short)face[i]);
                    indices.Add((short)face[i + 1]);
                }
            }

            Vector3 min = new Vector3(float.MaxValue), max = new Vector3(float.MinValue);
            for (int i = 0; i < vertexCount; i++)
            {
                Vector3 p = new Vector3(positions[i * 3], positions[i * 3 + 1], positions[i * 3 + 2]);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            Vector3 center = vertexCount == 0 ? Vector3.Zero : (min + max) * 0.5f;
            float radius = 0;
            for (int i = 0; i < vertexCount; i++)
                radius = Math.Max(radius, Vector3.Distance(center, new Vector3(positions[i * 3], positions[i * 3 + 1], positions[i * 3 + 2])));

            ModelMeshPart part = new ModelMeshPart
            {
                Effect = new BasicEffect(device),
                VertexStride = 12,
                NumVertices = vertexCount,
                PrimitiveCount = indices.Count / 3
            };
            meshes.Add(new ModelMesh(name, bone, new BoundingSphere(center, radius), new VertexBuffer(positions), new IndexBuffer(indices.ToArray()), part));
        }
    }
}
