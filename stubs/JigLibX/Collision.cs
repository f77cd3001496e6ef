// Stand-in for the missing part of JigLibX: collision skins, contact records and the brute-force collision system.
using System.Collections.Generic;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    public enum JPrimitiveType { Box, Capsule, Heightmap, TriangleMesh, Plane, Sphere }

    public enum Shape { SHAPE_CAPSULE = 1, SHAPE_HEIGHTMAP = 2, SHAPE_SPHERE = 5 }

    public struct CollDetectInfo
    {
        public CollisionSkin Skin0, Skin1;
        public int IndexPrim0, IndexPrim1;
    }

    /// <summary>One contact point: positions relative to each body, and the depth (negative: a gap).</summary>
    public struct SmallCollPointInfo
    {
        public Vector3 R0, R1;
        public float InitialPenetration;

        public SmallCollPointInfo(Vector3 r0, Vector3 r1, float initialPenetration)
        {
            R0 = r0;
            R1 = r1;
            InitialPenetration = initialPenetration;
        }
    }

    public class CollisionInfo
    {
        public CollDetectInfo SkinInfo;
        public Vector3 DirToBody0;
        public SmallCollPointInfo[] PointInfo;

        public static unsafe CollisionInfo GetCollisionInfo(CollDetectInfo info, Vector3 dirToBody0, SmallCollPointInfo* pointInfos, int numPointInfos)
        {
            CollisionInfo c = new CollisionInfo { SkinInfo = info, DirToBody0 = dirToBody0, PointInfo = new SmallCollPointInfo[numPointInfos] };
            for (int i = 0; i < numPointInfos; i++) c.PointInfo[i] = pointInfos[i];
            return c;
        }
    }

    public abstract class CollisionFunctor
    {
        public abstract unsafe void CollisionNotify(ref CollDetectInfo collDetectInfo, ref Vector3 dirToBody0, SmallCollPointInfo* pointInfos, int numCollPts);
    }

    /// <summary>
    /// Narrow phase for one pair of primitive types (type ids as in JPrimitiveType).
    /// </summary>
    public abstract class DetectFunctor
    {
        private static readonly Stack<SmallCollPointInfo[]> pool = new Stack<SmallCollPointInfo[]>();
        internal static float StepTime;

        /// <summary>
        /// This stub ignores the name argument; JigLibX keeps it as the functor's Name.
        /// </summary>
        protected DetectFunctor(string name, int type0, int type1)
        {
            Type0 = type0;
            Type1 = type1;
        }

        public int Type0 { get; private set; }
        public int Type1 { get; private set; }

        public abstract void CollDetect(CollDetectInfo info, float collTolerance, CollisionFunctor collisionFunctor);

        public static SmallCollPointInfo[] SCPIStackAlloc() { return pool.Count > 0 ? pool.Pop() : new SmallCollPointInfo[10]; }
        public static void FreeStackAlloc(SmallCollPointInfo[] buf) { pool.Push(buf); }
    }

    public abstract class CollisionSystem
    {
        private readonly DetectFunctor[,] detectors = new DetectFunctor[6, 6];

        protected CollisionSystem()
        {
            int sphere = (int)JPrimitiveType.Sphere, capsule = (int)JPrimitiveType.Capsule, box = (int)JPrimitiveType.Box, mesh = (int)JPrimitiveType.TriangleMesh;
            DetectFunctor[] all =
            {
                new CollDetectSphereHeightmap(), new CollDetectCapsuleHeightmap(), new CollDetectSpherePlane(),
                new CollDetectRoundMesh(sphere), new CollDetectRoundMesh(capsule), new CollDetectBoxMesh(),
                new CollDetectBoxBox(), new CollDetectRoundBox(sphere), new CollDetectRoundBox(capsule)
            };
            foreach (DetectFunctor f in all) detectors[f.Type0, f.Type1] = detectors[f.Type1, f.Type0] = f;
        }

        public bool UseSweepTests { get; set; }

        public abstract void AddCollisionSkin(CollisionSkin skin);
        public abstract void RemoveCollisionSkin(CollisionSkin skin);

        /// <summary>Clears every skin's Collisions and reports all contacts closer than collTolerance to the functor.</summary>
        public abstract void DetectAllCollisions(CollisionFunctor functor, float collTolerance);

        protected void DetectPair(CollisionSkin s0, CollisionSkin s1, CollisionFunctor functor, float collTolerance)
        {
            for (int i = 0; i < s0.NumPrimitives; i++)
                for (int j = 0; j < s1.NumPrimitives; j++)
                {
                    DetectFunctor f = detectors[s0.GetPrimitiveNewWorld(i).Type, s1.GetPrimitiveNewWorld(j).Type];
                    if (f != null) f.CollDetect(new CollDetectInfo { Skin0 = s0, Skin1 = s1, IndexPrim0 = i, IndexPrim1 = j }, collTolerance, functor);
                }
        }
    }

    /// <summary>Tests every pair of skins.</summary>
    public class CollisionSystemBrute : CollisionSystem
    {
        private readonly List<CollisionSkin> skins = new List<CollisionSkin>();

        public override void AddCollisionSkin(CollisionSkin skin) { if (!skins.Contains(skin)) skins.Add(skin); }

        public override void RemoveCollisionSkin(CollisionSkin skin)
        {
            skins.Remove(skin);
            skin.Collisions.Clear();
        }

        public override void DetectAllCollisions(CollisionFunctor functor, float collTolerance)
        {
            foreach (CollisionSkin s in skins) s.Collisions.Clear();
            for (int i = 0; i < skins.Count; i++)
                for (int j = i + 1; j < skins.Count; j++)
                {
                    Body b0 = skins[i].Owner, b1 = skins[j].Owner;
                    if (b0 != b1 && !(b0.Immovable && b1.Immovable)) DetectPair(skins[i], skins[j], functor, collTolerance);
                }
        }
    }

    /// <summary>
    /// The primitives of a body in body space, plus their world copies at the start (old) and end (new) of the step.
    /// </summary>
    public class CollisionSkin
    {
        private readonly List<Primitive> local = new List<Primitive>(), oldWorld = new List<Primitive>(), newWorld = new List<Primitive>();
        private readonly List<int> materials = new List<int>();

        public CollisionSkin(Body owner) { Owner = owner; }

        public Body Owner { get; private set; }
        public List<CollisionInfo> Collisions { get; } = new List<CollisionInfo>();
        internal int NumPrimitives { get { return local.Count; } }

        public void AddPrimitive(Primitive prim, int materialID)
        {
            local.Add(prim);
            oldWorld.Add(prim.Clone());
            newWorld.Add(prim.Clone());
            materials.Add(materialID);
        }

        public Primitive GetPrimitiveLocal(int i) { return local[i]; }
        public Primitive GetPrimitiveOldWorld(int i) { return oldWorld[i]; }
        public Primitive GetPrimitiveNewWorld(int i) { return newWorld[i]; }
        internal int GetMaterialID(int i) { return materials[i]; }

        /// <summary>Contact veto hook; every contact is kept.</summary>
        public bool OnCollisionEvent(CollisionSkin skin0, CollisionSkin skin1) { return true; }

        public void ApplyLocalTransform(Transform t)
        {
            foreach (Primitive p in local) p.Transform = Transform.Multiply(t, p.Transform);
            Owner.UpdateSkin();
            StoreOld();
        }

        internal void SetTransform(Transform t)
        {
            for (int i = 0; i < local.Count; i++) newWorld[i].Transform = Transform.Multiply(t, local[i].Transform);
        }

        internal void StoreOld()
        {
            for (int i = 0; i < local.Count; i++) oldWorld[i].Transform = newWorld[i].Transform;
        }

        /// <summary>Solid primitives sharing the given total mass by volume; inertia about the skin origin and about the centre of mass.</summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass, out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            // Here MassOrDensity is always taken as the total mass of solid primitives. JigLibX
            // also reads MassType and MassDistribution from PrimitiveProperties, and can treat the
            // value as a density or the primitives as shells.
            mass = primitiveProperties.MassOrDensity;
            float volume = 0f;
            centerOfMass = Vector3.Zero;
            foreach (Primitive p in local)
            {
                volume += p.Volume;
                centerOfMass += p.Centre * p.Volume;
            }
            centerOfMass /= volume;
            inertiaTensorCoM = new Matrix();
            foreach (Primitive p in local)
            {
                float m = mass * p.Volume / volume;
                Matrix o = p.Transform.Orientation;
                inertiaTensorCoM += Matrix.Transpose(o) * Matrix.CreateScale(p.UnitInertia * m) * o + Shift(p.Centre - centerOfMass, m);
            }
            inertiaTensorCoM.M44 = 1f;
            inertiaTensor = inertiaTensorCoM + Shift(centerOfMass, mass);
        }

        private static Matrix Shift(Vector3 d, float m)
        {
            return new Matrix(m * (d.Y * d.Y + d.Z * d.Z), -m * d.X * d.Y, -m * d.X * d.Z, 0f,
                -m * d.X * d.Y, m * (d.X * d.X + d.Z * d.Z), -m * d.Y * d.Z, 0f,
                -m * d.X * d.Z, -m * d.Y * d.Z, m * (d.X * d.X + d.Y * d.Y), 0f, 0f, 0f, 0f, 0f);
        }

        /// <summary>Nearest crossing of the segment with the skin's world primitives; the normal faces the segment's start.</summary>
        public bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = float.MaxValue;
            pos = normal = Vector3.Zero;
            foreach (Primitive p in newWorld)
            {
                float f;
                Vector3 hp, hn;
                if (p.SegmentIntersect(out f, out hp, out hn, seg) && f < frac)
                {
                    frac = f;
                    pos = hp;
                    normal = hn;
                }
            }
            return frac <= 1f;
        }
    }
}
