/*
 * Builds a static collision body for a level model. Every mesh's vertices are read back from its
 * vertex buffer, moved into world space and appended to one shared list, and its indices are
 * rebased onto that list. The result becomes a single TriangleMesh primitive on the body's
 * collision skin. The constructor does all of this.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;

namespace Soldavia
{
    /// <summary>
    /// Static collision shape of a level: one triangle mesh made of all the triangles of its model.
    /// </summary>
    public class TriangleMeshObject : DrawableGameComponent
    {
        private Body _body;
        private CollisionSkin _skin;

        public Body Body
        {
            get { return _body; }
        }

        public CollisionSkin Skin
        {
            get { return _skin; }
        }

        /// <summary>
        /// Each mesh is taken through its bone's absolute transform, then the orientation and the position.
        /// </summary>
        public TriangleMeshObject(Game game, Model model, Matrix orientation, Vector3 position)
            : base(game)
        {
            _body = new Body();
            _skin = new CollisionSkin(_body);
            // The skin is created with the body as its owner, and the body is pointed back at the
            // skin, so each can reach the other.
            _body.CollisionSkin = _skin;

            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            // With row vectors the orientation turns first and the translation moves after it.
            // meshWorld below puts the bone transform ahead of both.
            Matrix world = orientation * Matrix.CreateTranslation(position);

            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The vertex buffer is read as packed Vector3 values of 12 bytes each, and the
                // index buffer as 16-bit values.
                Vector3[] meshVertices = new Vector3[mesh.VertexBuffer.SizeInBytes / 12];
                short[] meshIndices = new short[mesh.IndexBuffer.SizeInBytes / 2];
                mesh.VertexBuffer.GetData<Vector3>(meshVertices);
                mesh.IndexBuffer.GetData<short>(meshIndices);

                // This mesh's indices are shifted past the vertices of earlier meshes. If those
                // added 100 vertices, local index 5 becomes 105, plus BaseVertex.
                int offset = vertices.Count;
                Matrix meshWorld = transforms[mesh.ParentBone.Index] * world;
                foreach (Vector3 v in meshVertices)
                    vertices.Add(Vector3.Transform(v, meshWorld));
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Each part is read as a triangle list, three indices per primitive, starting
                    // at StartIndex. The ushort cast reads stored 16-bit values above 32767 as
                    // positive, so -1 becomes 65535.
                    for (int i = 0; i < part.PrimitiveCount * 3; i++)
                        indices.Add(offset + part.BaseVertex + (ushort)meshIndices[part.StartIndex + i]);
                }
            }

            _skin.AddPrimitive(new TriangleMesh(vertices, indices), (int)MaterialTable.MaterialID.NotBouncyNormal);
        }
    }
}
