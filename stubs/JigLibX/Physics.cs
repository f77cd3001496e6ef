// Stand-in for the missing part of JigLibX: rigid Body and PhysicsSystem (step, impulse contact solver).
using System;
using System.Collections.Generic;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using Microsoft.Xna.Framework;

namespace JigLibX.Physics
{
    /// <summary>
    /// Rigid body: its origin is the centre of mass; the skin moves with it.
    /// </summary>
    public class Body
    {
        private Transform transform = Transform.Identity;
        internal Transform next = Transform.Identity;
        private Vector3 force, torque;
        private float invMass = 1f;
        private Matrix bodyInvInertia = Matrix.Identity, worldInvInertia;
        internal Vector3 push;

        public CollisionSkin CollisionSkin { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
        public Vector3 OldVelocity { get; private set; }
        public Vector3 OldPosition { get; private set; }
        public bool ApplyGravity { get; set; } = true;
        public bool AllowFreezing { get; set; } = true;
        public bool Immovable { get; set; }
        /// <summary>
        /// Nothing in this stub sets this to false, so bodies never go to sleep. JigLibX
        /// deactivates bodies that stay at rest when freezing is enabled.
        /// </summary>
        public bool IsActive { get; private set; } = true;

        public float Mass { set { invMass = 1f / value; } }
        public Matrix BodyInertia { set { bodyInvInertia = Matrix.Invert(value); } }

        public Vector3 Position
        {
            get { return transform.Position; }
            set { transform.Position = value; next = transform; UpdateSkin(); }
        }

        public Matrix Orientation { get { return transform.Orientation; } }

        public void SetBodyInvInertia(float x, float y, float z) { bodyInvInertia = Matrix.CreateScale(x, y, z); }
        public void SetActive() { IsActive = true; }
        public void MoveTo(Vector3 pos, Matrix orient) { transform = next = new Transform(pos, orient); UpdateSkin(); }
        public void AddWorldForce(Vector3 f) { force += f; }
        public void AddBodyTorque(Vector3 t) { torque += Vector3.TransformNormal(t, transform.Orientation); }
        public void EnableBody() { PhysicsSystem.CurrentPhysicsSystem.AddBody(this); }
        public void DisableBody() { PhysicsSystem.CurrentPhysicsSystem.RemoveBody(this); }

        /// <summary>
        /// Called every step after gravity and forces have changed the velocities, before contacts are found.
        /// </summary>
        public virtual void AddExternalForces(float dt) { }

        internal float InvMass { get { return Immovable ? 0f : invMass; } }

        internal Vector3 InvInertia(Vector3 v) { return Immovable ? Vector3.Zero : Vector3.TransformNormal(v, worldInvInertia); }

        internal Vector3 PointVelocity(Vector3 r) { return Velocity + Vector3.Cross(AngularVelocity, r); }

        internal void ApplyImpulse(Vector3 j, Vector3 r)
        {
            Velocity += j * InvMass;
            AngularVelocity += InvInertia(Vector3.Cross(r, j));
        }

        internal void ClearForces() { force = torque = Vector3.Zero; }

        internal void UpdateSkin() { if (CollisionSkin != null) CollisionSkin.SetTransform(transform); }

        internal void BeginStep()
        {
            OldPosition = transform.Position;
            OldVelocity = Velocity;
            if (CollisionSkin != null) CollisionSkin.StoreOld();
        }

        internal void UpdateVelocity(Vector3 gravity, float dt)
        {
            Matrix o = transform.Orientation;
            worldInvInertia = Matrix.Transpose(o) * bodyInvInertia * o;
            if (Immovable) return;
            Velocity += (force * invMass + (ApplyGravity ? gravity : Vector3.Zero)) * dt;
            AngularVelocity += InvInertia(torque) * dt;
            // This runs after the velocity update, and ApplyPush clears the forces at the end of
            // the step, so forces added from an override never reach the velocities. JigLibX calls
            // AddExternalForces before integrating velocities, so forces added there act in the
            // same step.
            AddExternalForces(dt);
        }

        /// <summary>Advances the transform by the velocities; predict = true only moves the skin's new world primitives there.</summary>
        internal void Advance(float dt, bool predict)
        {
            Transform t = transform;
            TransformRate rate = new TransformRate(Velocity, AngularVelocity);
            t.ApplyTransformRate(ref rate, dt);
            Vector3 r = Vector3.Normalize(t.Orientation.Right), b = Vector3.Normalize(Vector3.Cross(r, t.Orientation.Up));
            t.Orientation = Matrix.Identity;
            t.Orientation.Right = r;
            t.Orientation.Up = Vector3.Cross(b, r);
            t.Orientation.Backward = b;
            next = t;
            if (predict && CollisionSkin != null) CollisionSkin.SetTransform(t);
            if (!predict) transform = t;
        }

        internal void ApplyPush()
        {
            transform.Position += push;
            push = Vector3.Zero;
            UpdateSkin();
            ClearForces();
        }
    }

    /// <summary>
    /// The world: bodies, controllers, collision detection and a sequential impulse solver.
    /// </summary>
    public class PhysicsSystem
    {
        public enum Solver { Combined }

        private const float Tolerance = 1f, Slop = 0.05f;
        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Controller> controllers = new List<Controller>();
        private readonly List<CollisionInfo> colls = new List<CollisionInfo>();
        private readonly List<Contact> contacts = new List<Contact>();
        private readonly CollisionFunctor functor;

        public PhysicsSystem()
        {
            functor = new BasicCollisionFunctor(colls);
            CurrentPhysicsSystem = this;
        }

        public static PhysicsSystem CurrentPhysicsSystem { get; private set; }
        public CollisionSystem CollisionSystem { get; set; }
        /// <summary>
        /// This stub never reads EnableFreezing, AllowFreezing or SolverType: the same solver runs
        /// and no body freezes, whatever they are set to.
        /// </summary>
        public bool EnableFreezing { get; set; }
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }
        public Vector3 Gravity { get; set; }

        public void AddBody(Body body)
        {
            if (bodies.Contains(body)) return;
            bodies.Add(body);
            body.ClearForces();
            if (body.CollisionSkin != null) CollisionSystem.AddCollisionSkin(body.CollisionSkin);
        }

        public void RemoveBody(Body body)
        {
            if (!bodies.Remove(body)) return;
            if (body.CollisionSkin != null) CollisionSystem.RemoveCollisionSkin(body.CollisionSkin);
        }

        public void AddController(Controller c) { controllers.Add(c); }
        public void RemoveController(Controller c) { controllers.Remove(c); }

        public void Integrate(float dt)
        {
            foreach (Body b in bodies) b.BeginStep();
            foreach (Controller c in controllers) c.UpdateController(dt);
            foreach (Body b in bodies)
            {
                b.UpdateVelocity(Gravity, dt);
                b.Advance(dt, true);
            }

            // Contacts are found where the bodies would be at the end of the step.
            colls.Clear();
            DetectFunctor.StepTime = dt;
            CollisionSystem.DetectAllCollisions(functor, Tolerance);

            contacts.Clear();
            foreach (CollisionInfo ci in colls)
            {
                CollDetectInfo s = ci.SkinInfo;
                MaterialPairProperties m = MaterialTable.GetPairProperties(s.Skin0.GetMaterialID(s.IndexPrim0), s.Skin1.GetMaterialID(s.IndexPrim1));
                foreach (SmallCollPointInfo p in ci.PointInfo)
                    contacts.Add(new Contact(s.Skin0.Owner, s.Skin1.Owner, ci.DirToBody0, p, m, dt));
            }
            for (int i = 0; i < NumCollisionIterations; i++)
                foreach (Contact c in contacts) c.Solve();

            foreach (Contact c in contacts) c.Predict(dt, Slop, 1f / NumPenetrationRelaxtionTimesteps);
            foreach (Body b in bodies) if (!b.Immovable) b.Advance(dt, false);
            for (int i = 0; i < NumContactIterations; i++)
                foreach (Contact c in contacts) c.Push();
            foreach (Body b in bodies) b.ApplyPush();
        }

        /// <summary>One contact point between two bodies; normal N points toward B0.</summary>
        private sealed class Contact
        {
            private readonly Body b0, b1;
            private readonly Vector3 n, r0, r1;
            private readonly float minVn, kn, staticFriction, dynamicFriction;
            private float pn, depth, target;
            private Vector3 pt;

            public Contact(Body b0, Body b1, Vector3 n, SmallCollPointInfo p, MaterialPairProperties m, float dt)
            {
                this.b0 = b0;
                this.b1 = b1;
                this.n = n;
                r0 = p.R0;
                r1 = p.R1;
                depth = p.InitialPenetration;
                minVn = System.Math.Min(depth, 0f) / dt;
                kn = K(n);
                staticFriction = m.StaticFriction;
                dynamicFriction = m.DynamicFriction;
            }

            private float K(Vector3 d)
            {
                return b0.InvMass + b1.InvMass + Vector3.Dot(d, Vector3.Cross(b0.InvInertia(Vector3.Cross(r0, d)), r0))
                    + Vector3.Dot(d, Vector3.Cross(b1.InvInertia(Vector3.Cross(r1, d)), r1));
            }

            private Vector3 RelativeVelocity() { return b0.PointVelocity(r0) - b1.PointVelocity(r1); }

            private void Apply(Vector3 j)
            {
                b0.ApplyImpulse(j, r0);
                b1.ApplyImpulse(-j, r1);
            }

            public void Solve()
            {
                float p = System.Math.Max(pn + (minVn - Vector3.Dot(RelativeVelocity(), n)) / kn, 0f);
                Apply(n * (p - pn));
                pn = p;

                Vector3 v = RelativeVelocity();
                Vector3 vt = v - n * Vector3.Dot(v, n);
                float s = vt.Length();
                if (s < 1e-4f) return;
                Vector3 f = pt - vt / K(vt / s);
                float max = (s < 1f ? staticFriction : dynamicFriction) * pn, len = f.Length();
                if (len > max) f *= max / len;
                Apply(f - pt);
                pt = f;
            }

            public void Predict(float dt, float slop, float relax)
            {
                depth -= Vector3.Dot(RelativeVelocity(), n) * dt;
                target = depth > slop ? depth - (depth - slop) * relax : depth;
            }

            public void Push()
            {
                float d = depth - Vector3.Dot(n, b0.push - b1.push), m = b0.InvMass + b1.InvMass;
                if (d <= target || m <= 0f) return;
                Vector3 dp = n * ((d - target) / m);
                b0.push += dp * b0.InvMass;
                b1.push -= dp * b1.InvMass;
            }
        }
    }
}
