// Stand-in for the missing part of JigLibX: primitives, materials, Distance and JiggleMath.
using System.Collections.Generic;
using JigLibX.Collision;
using JigLibX.Math;
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A shape placed by its Transform (in skin space for local primitives, in world space for world copies).
    /// </summary>
    public abstract class Primitive
    {
        protected Primitive(int type)
        {
            Type = type;
            Transform = Transform.Identity;
        }

        public int Type { get; private set; }
        public Transform Transform { get; internal set; }

        internal virtual float Volume { get { return 0f; } }
        internal virtual Vector3 Centre { get { return Transform.Position; } }

        /// <summary>Diagonal inertia per unit mass about the centre, in the primitive's own axes.</summary>
        internal virtual Vector3 UnitInertia { get { return Vector3.Zero; } }

        internal virtual Primitive Clone() { return (Primitive)MemberwiseClone(); }

        /// <summary>
        /// Sphere, Capsule and Box keep this version, so in this stub a segment test against them
        /// always misses. In JigLibX each of them computes a real segment intersection.
        /// </summary>
        internal virtual bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = 0f;
            pos = normal = Vector3.Zero;
            return false;
        }
    }

    public class Sphere : Primitive
    {
        public Sphere(Vector3 pos, float radius) : base((int)JPrimitiveType.Sphere)
        {
            Transform = new Transform(pos, Matrix.Identity);
            Radius = radius;
        }

        public Vector3 Position { get { return Transform.Position; } }
        public float Radius { get; private set; }
        internal override float Volume { get { return 4.18879f * Radius * Radius * Radius; } }
        internal override Vector3 UnitInertia { get { return new Vector3(0.4f * Radius * Radius); } }
    }

    /// <summary>Capsule: the points within Radius of the axis from Position to GetEnd() (Length along the orientation's Backward).</summary>
    public class Capsule : Primitive
    {
        public Capsule(Vector3 pos, Matrix orient, float radius, float length) : base((int)JPrimitiveType.Capsule)
        {
            Transform = new Transform(pos, orient);
            Radius = radius;
            Length = length;
        }

        public Vector3 Position { get { return Transform.Position; } }
        public float Radius { get; private set; }
        public float Length { get; private set; }
        public Vector3 GetEnd() { return Transform.Position + Transform.Orientation.Backward * Length; }

        internal override Vector3 Centre { get { return Transform.Position + Transform.Orientation.Backward * (Length * 0.5f); } }
        internal override float Volume { get { return MathHelper.Pi * Radius * Radius * Length + 4.18879f * Radius * Radius * Radius; } }

        internal override Vector3 UnitInertia
        {
            get
            {
                float r2 = Radius * Radius, c = MathHelper.Pi * r2 * Length / Volume, s = 1f - c;
                float across = c * (3f * r2 + Length * Length) / 12f + s * (0.4f * r2 + Length * Length / 4f + 0.375f * Radius * Length);
                return new Vector3(across, across, c * r2 / 2f + s * 0.4f * r2);
            }
        }
    }

    /// <summary>Box centred on its position, with full side lengths along the orientation's axes.</summary>
    public class Box : Primitive
    {
        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths) : base((int)JPrimitiveType.Box)
        {
            Transform = new Transform(pos, orient);
            SideLengths = sideLengths;
        }

        public Vector3 SideLengths { get; private set; }
        internal override float Volume { get { return SideLengths.X * SideLengths.Y * SideLengths.Z; } }

        internal override Vector3 UnitInertia
        {
            get
            {
                Vector3 s = SideLengths * SideLengths / 12f;
                return new Vector3(s.Y + s.Z, s.X + s.Z, s.X + s.Y);
            }
        }

        internal Vector3 Axis(int i) { return i == 0 ? Transform.Orientation.Right : i == 1 ? Transform.Orientation.Up : Transform.Orientation.Backward; }
        internal float Half(int i) { return (i == 0 ? SideLengths.X : i == 1 ? SideLengths.Y : SideLengths.Z) * 0.5f; }

        /// <summary>Half the box's extent along a unit direction.</summary>
        internal float Extent(Vector3 d)
        {
            float e = 0f;
            for (int i = 0; i < 3; i++) e += System.Math.Abs(Vector3.Dot(d, Axis(i))) * Half(i);
            return e;
        }

        internal Vector3 Corner(int k)
        {
            Vector3 c = Transform.Position;
            for (int i = 0; i < 3; i++) c += Axis(i) * (((k >> i) & 1) == 0 ? -Half(i) : Half(i));
            return c;
        }

        internal Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = Transform.Position;
            for (int i = 0; i < 3; i++) c += Axis(i) * MathHelper.Clamp(Vector3.Dot(p - Transform.Position, Axis(i)), -Half(i), Half(i));
            return c;
        }
    }

    /// <summary>Flat ground: the surface is the horizontal plane through the heightmap's position.</summary>
    public class Heightmap : Primitive
    {
        /// <summary>
        /// This stub takes no height data and treats the ground as flat: height is measured from
        /// the position's Y and the normal is always Up. JigLibX's Heightmap is built from a grid
        /// of heights and interpolates both the height and the normal.
        /// </summary>
        public Heightmap() : base((int)JPrimitiveType.Heightmap) { }

        public float GetHeight(Vector3 point) { return point.Y - Transform.Position.Y; }

        public void GetHeightAndNormal(out float height, out Vector3 normal, Vector3 point)
        {
            height = GetHeight(point);
            normal = Vector3.Up;
        }
    }

    /// <summary>Plane of points x with Dot(normal, x) + D = 0 in plane space.</summary>
    public class Plane : Primitive
    {
        public Vector3 normal;
        public float D;

        public Plane(Vector3 normal, float d) : base((int)JPrimitiveType.Plane)
        {
            this.normal = normal;
            D = d;
        }

        public Vector3 Normal { get { return normal; } }
        public Matrix InverseTransformMatrix { get { return Matrix.Invert(Transform.Orientation * Matrix.CreateTranslation(Transform.Position)); } }
    }

    /// <summary>
    /// Triangles given in world space (the owning body stays at the origin); it is not moved by its Transform.
    /// </summary>
    public class TriangleMesh : Primitive
    {
        private readonly Vector3[] corners, min, max;

        /// <summary>
        /// Corners are copied into flat per-triangle arrays and searched linearly. JigLibX builds
        /// its mesh into an octree and places it by its Transform, which this stub ignores.
        /// </summary>
        public TriangleMesh(List<Vector3> vertices, List<int> indices) : base((int)JPrimitiveType.TriangleMesh)
        {
            corners = new Vector3[indices.Count];
            min = new Vector3[indices.Count / 3];
            max = new Vector3[indices.Count / 3];
            for (int i = 0; i < corners.Length; i++) corners[i] = vertices[indices[i]];
            for (int t = 0; t < min.Length; t++)
            {
                min[t] = Vector3.Min(corners[3 * t], Vector3.Min(corners[3 * t + 1], corners[3 * t + 2]));
                max[t] = Vector3.Max(corners[3 * t], Vector3.Max(corners[3 * t + 1], corners[3 * t + 2]));
            }
        }

        internal int TriangleCount { get { return min.Length; } }
        internal Vector3 this[int t, int k] { get { return corners[3 * t + k]; } }
        internal bool Overlaps(int t, Vector3 lo, Vector3 hi)
        {
            return min[t].X <= hi.X && min[t].Y <= hi.Y && min[t].Z <= hi.Z && max[t].X >= lo.X && max[t].Y >= lo.Y && max[t].Z >= lo.Z;
        }

        internal Vector3 Normal(int t) { return Vector3.Normalize(Vector3.Cross(this[t, 1] - this[t, 0], this[t, 2] - this[t, 0])); }

        internal override Primitive Clone() { return this; }

        internal override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = float.MaxValue;
            pos = normal = Vector3.Zero;
            for (int t = 0; t < min.Length; t++)
            {
                Vector3 a = this[t, 0], e1 = this[t, 1] - a, e2 = this[t, 2] - a;
                Vector3 p = Vector3.Cross(seg.Delta, e2);
                float det = Vector3.Dot(e1, p);
                if (System.Math.Abs(det) < 1e-9f) continue;
                Vector3 s = seg.Origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(seg.Delta, q) / det, f = Vector3.Dot(e2, q) / det;
                if (u < 0f || v < 0f || u + v > 1f || f < 0f || f > 1f || f >= frac) continue;
                frac = f;
                normal = Normal(t);
                if (Vector3.Dot(normal, seg.Delta) > 0f) normal = -normal;
            }
            if (frac > 1f) return false;
            pos = seg.GetPoint(frac);
            return true;
        }
    }

    public static class Distance
    {
        public static float PointPlaneDistance(Vector3 pt, Plane plane) { return Vector3.Dot(plane.normal, pt) + plane.D; }
    }

    /// <summary>Material ids and their friction; contacts never bounce.</summary>
    public class MaterialTable
    {
        public enum MaterialID { NotBouncyNormal }

        /// <summary>
        /// Only NotBouncyNormal exists here, as index 0 of a single fixed entry, whereas JigLibX's
        /// MaterialTable defines several more material ids.
        /// </summary>
        private static readonly MaterialProperties[] properties = { new MaterialProperties(0f, 0.4f, 0.3f) };

        public static MaterialPairProperties GetPairProperties(int id0, int id1)
        {
            MaterialProperties a = properties[id0], b = properties[id1];
            return new MaterialPairProperties(a.Elasticity * b.Elasticity, (a.StaticRoughness + b.StaticRoughness) * 0.5f, (a.DynamicRoughness + b.DynamicRoughness) * 0.5f);
        }
    }
}

namespace JigLibX.Math
{
    public static class JiggleMath
    {
        /// <summary>Normalises v in place; a (nearly) zero vector is left as it is.</summary>
        public static void NormalizeSafe(ref Vector3 v)
        {
            float len = v.Length();
            if (len > 1e-6f) v /= len;
        }
    }
}
