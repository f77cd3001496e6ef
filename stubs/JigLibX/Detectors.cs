// Stand-in for the missing part of JigLibX: narrow-phase tests for sphere, capsule and box against the triangle mesh and boxes.
using System;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    /// <summary>
    /// Shared helpers. Detectors test the primitives where the bodies would be at the end of the step, and
    /// report each point's depth as it was at the start of the step along the contact normal.
    /// </summary>
    internal abstract class ContactDetector : DetectFunctor
    {
        private static readonly Vector3[] points = new Vector3[8];
        private static readonly float[] depths = new float[8];
        private static int count;

        protected ContactDetector(string name, int type0, int type1) : base(name, type0, type1) { }

        /// <summary>Swaps the pair so that Skin0 holds the Type0 primitive.</summary>
        protected void Order(ref CollDetectInfo info)
        {
            if (info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0).Type == Type0) return;
            CollisionSkin s = info.Skin0;
            info.Skin0 = info.Skin1;
            info.Skin1 = s;
            int i = info.IndexPrim0;
            info.IndexPrim0 = info.IndexPrim1;
            info.IndexPrim1 = i;
        }

        protected static void Add(Vector3 point, float depth)
        {
            points[count] = point;
            depths[count++] = depth;
        }

        /// <summary>Sends the added points, with the normal toward body 0, to the functor.</summary>
        protected static unsafe void Emit(CollDetectInfo info, Vector3 n, CollisionFunctor f)
        {
            Body b0 = info.Skin0.Owner, b1 = info.Skin1.Owner;
            SmallCollPointInfo* buf = stackalloc SmallCollPointInfo[8];
            for (int i = 0; i < count; i++)
            {
                Vector3 r0 = points[i] - b0.next.Position, r1 = points[i] - b1.next.Position;
                buf[i] = new SmallCollPointInfo(r0, r1, depths[i] + Vector3.Dot(n, b0.PointVelocity(r0) - b1.PointVelocity(r1)) * StepTime);
            }
            int num = count;
            count = 0;
            if (num > 0) f.CollisionNotify(ref info, ref n, buf, num);
        }

        protected static float Round(Primitive p, out Vector3 a, out Vector3 b)
        {
            Capsule c = p as Capsule;
            if (c != null)
            {
                a = c.Position;
                b = c.GetEnd();
                return c.Radius;
            }
            Sphere s = (Sphere)p;
            a = b = s.Position;
            return s.Radius;
        }

        protected static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            float l = d.LengthSquared();
            return l < 1e-12f ? a : a + d * MathHelper.Clamp(Vector3.Dot(p - a, d) / l, 0f, 1f);
        }

        protected static bool Inside(Vector3 q, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            return Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0f && Vector3.Dot(Vector3.Cross(c - b, q - b), n) >= 0f && Vector3.Dot(Vector3.Cross(a - c, q - c), n) >= 0f;
        }

        protected static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            Vector3 q = p - n * Vector3.Dot(p - a, n);
            if (Inside(q, a, b, c, n)) return q;
            Vector3 best = OnSegment(p, a, b), e1 = OnSegment(p, b, c), e2 = OnSegment(p, c, a);
            if (Vector3.DistanceSquared(p, e1) < Vector3.DistanceSquared(p, best)) best = e1;
            return Vector3.DistanceSquared(p, e2) < Vector3.DistanceSquared(p, best) ? e2 : best;
        }

        /// <summary>Closest points of segment a-b (returned) and a convex shape (q), by alternating projections.</summary>
        protected static Vector3 Nearest(Vector3 a, Vector3 b, Func<Vector3, Vector3> onShape, out Vector3 q)
        {
            Vector3 p = (a + b) * 0.5f;
            q = onShape(p);
            for (int i = 0; i < 4; i++)
            {
                p = OnSegment(q, a, b);
                q = onShape(p);
            }
            return p;
        }
    }

    /// <summary>Sphere or capsule against a triangle mesh: one point per triangle within reach.</summary>
    internal class CollDetectRoundMesh : ContactDetector
    {
        public CollDetectRoundMesh(int type0) : base("RoundMesh", type0, (int)JPrimitiveType.TriangleMesh) { }

        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            Order(ref info);
            Vector3 a, b;
            float r = Round(info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0), out a, out b);
            TriangleMesh mesh = (TriangleMesh)info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            Vector3 reach = new Vector3(r + collTolerance), lo = Vector3.Min(a, b) - reach, hi = Vector3.Max(a, b) + reach;
            // Every triangle's bounding box is tested in turn here, whereas JigLibX's mesh
            // detectors first ask the mesh's octree for the triangles that overlap the query box.
            for (int t = 0; t < mesh.TriangleCount; t++)
            {
                if (!mesh.Overlaps(t, lo, hi)) continue;
                Vector3 n = mesh.Normal(t), q;
                Vector3 p = Nearest(a, b, x => OnTriangle(x, mesh[t, 0], mesh[t, 1], mesh[t, 2], n), out q);
                float d = Vector3.Distance(p, q);
                if (d >= r + collTolerance || d < 1e-6f) continue;
                n = (p - q) / d;
                Add(p - n * r, r - d);
                Emit(info, n, collisionFunctor);
            }
        }
    }

    /// <summary>Sphere or capsule against a box.</summary>
    internal class CollDetectRoundBox : ContactDetector
    {
        public CollDetectRoundBox(int type0) : base("RoundBox", type0, (int)JPrimitiveType.Box) { }

        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            Order(ref info);
            Vector3 a, b, q, n;
            float r = Round(info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0), out a, out b);
            Box box = (Box)info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            Vector3 p = Nearest(a, b, box.ClosestPoint, out q), l = p - box.Transform.Position;
            float d = Vector3.Distance(p, q);
            if (d >= r + collTolerance) return;
            if (d > 1e-6f)
                n = (p - q) / d;
            else
            {
                // The axis is inside the box: it leaves through the nearest face.
                int best = 0;
                for (int i = 1; i < 3; i++)
                    if (box.Half(i) - System.Math.Abs(Vector3.Dot(l, box.Axis(i))) < box.Half(best) - System.Math.Abs(Vector3.Dot(l, box.Axis(best)))) best = i;
                float s = Vector3.Dot(l, box.Axis(best));
                n = box.Axis(best) * (s < 0f ? -1f : 1f);
                d = System.Math.Abs(s) - box.Half(best);
            }
            Add(p - n * r, r - d);
            Emit(info, n, collisionFunctor);
        }
    }

    /// <summary>Box corners against the triangles of a mesh; the normal faces the box's centre.</summary>
    internal class CollDetectBoxMesh : ContactDetector
    {
        public CollDetectBoxMesh() : base("BoxMesh", (int)JPrimitiveType.Box, (int)JPrimitiveType.TriangleMesh) { }

        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            Order(ref info);
            Box box = (Box)info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0);
            TriangleMesh mesh = (TriangleMesh)info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            Vector3 c = box.Transform.Position;
            Vector3 e = new Vector3(box.Extent(Vector3.UnitX), box.Extent(Vector3.UnitY), box.Extent(Vector3.UnitZ)) + new Vector3(collTolerance);
            float maxDepth = System.Math.Min(box.Half(0), System.Math.Min(box.Half(1), box.Half(2)));
            for (int t = 0; t < mesh.TriangleCount; t++)
            {
                if (!mesh.Overlaps(t, c - e, c + e)) continue;
                Vector3 w = mesh.Normal(t), v = mesh[t, 0];
                Vector3 n = Vector3.Dot(c - v, w) < 0f ? -w : w;
                for (int k = 0; k < 8; k++)
                {
                    Vector3 p = box.Corner(k);
                    float d = Vector3.Dot(p - v, n);
                    if (d < collTolerance && d > -maxDepth && Inside(p - n * d, v, mesh[t, 1], mesh[t, 2], w)) Add(p, -d);
                }
                Emit(info, n, collisionFunctor);
            }
        }
    }

    /// <summary>Box against box: the face axis of least overlap, with the other box's corners near that face.</summary>
    internal class CollDetectBoxBox : ContactDetector
    {
        public CollDetectBoxBox() : base("BoxBox", (int)JPrimitiveType.Box, (int)JPrimitiveType.Box) { }

        public override void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor)
        {
            Box a = (Box)info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0), b = (Box)info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1);
            Vector3 d = b.Transform.Position - a.Transform.Position, n = Vector3.Zero;
            float least = float.MaxValue;
            bool refA = true;
            // Only the six face normals are tried as separating axes. JigLibX's box-box test also
            // tries the nine cross products of edge directions, so a pair that is separated only
            // along such an axis is not rejected here.
            for (int i = 0; i < 6; i++)
            {
                Vector3 ax = i < 3 ? a.Axis(i) : b.Axis(i - 3);
                float o = a.Extent(ax) + b.Extent(ax) - System.Math.Abs(Vector3.Dot(d, ax));
                if (o < -collTolerance) return;
                if (o < least)
                {
                    least = o;
                    n = ax;
                    refA = i < 3;
                }
            }
            Box r = refA ? a : b, s = refA ? b : a;
            if (Vector3.Dot(s.Transform.Position - r.Transform.Position, n) < 0f) n = -n;
            for (int k = 0; k < 8; k++)
            {
                Vector3 p = s.Corner(k), l = p - r.Transform.Position;
                bool inside = true;
                for (int i = 0; i < 3; i++) inside &= System.Math.Abs(Vector3.Dot(l, r.Axis(i))) <= r.Half(i) + collTolerance;
                if (inside) Add(p, r.Extent(n) - Vector3.Dot(l, n));
            }
            Emit(info, refA ? -n : n, collisionFunctor);
        }
    }
}
