/*
 * Builds a JigLibX rigid body with one box collision primitive and pairs it with a controller that
 * pushes a stored force and torque into that body each physics step. The constructor's order
 * matters: the skin must hold the box before SetMass can read mass properties from it. The center
 * of mass that SetMass returns is then used to shift the skin, so the body's origin sits at that
 * center. GetWorldMatrix turns the simulated pose back into a render matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX.Physics;

namespace Soldavia
{
    public class BoxActor : DrawableGameComponent
    {
        private Vector3 position;
        private Vector3 _size;
        private physController controller;
        private Body _body;
        private CollisionSkin _skin;

        public Body Body
        {
            get
            {
                return _body;
            }
        }

        public physController BodyController 
        {
            get
            {
                return controller;
            }
        }

        public CollisionSkin Skin
        {
            get
            {
                return _skin;
            }
        }

        public BoxActor(Game game, Vector3 position, Vector3 size)
            : base(game)
        {
            this.position = position;
            _size = size;
            controller = new physController();
            _body = new Body();
            _skin = new CollisionSkin(_body);
            _body.CollisionSkin = _skin;
            Box box = new Box(position, Matrix.Identity, size);
            _skin.AddPrimitive(box, (int)MaterialTable.MaterialID.NotBouncyNormal);
            // Needs _skin and _body already assigned, because SetMass reads them through the Skin
            // and Body properties.
            Vector3 com = SetMass(1.0f);

            _body.MoveTo(position, Matrix.Identity);

            // Moves the primitives by minus the reported center of mass, so the body position the
            // simulation tracks is that center rather than the box's placement point.
            _skin.ApplyLocalTransform(new JigLibX.Math.Transform(-com, Matrix.Identity));

            _body.EnableBody();
            // The body is enabled before the controller is registered, so a controller step never
            // sees an unregistered body.
            controller.Initialize(_body);
        }

        private Vector3 SetMass(float mass)
        {
            PrimitiveProperties primitiveProperties = new PrimitiveProperties(
              PrimitiveProperties.MassDistributionEnum.Solid,
              PrimitiveProperties.MassTypeEnum.Mass, mass);

            float junk; Vector3 com; Matrix it, itCoM;
            Skin.GetMassProperties(primitiveProperties, out junk, out com, out it, out itCoM);
            Body.BodyInertia = itCoM;

            // The first out value from GetMassProperties, held in junk, is the mass assigned to
            // the body.
            Body.Mass = junk;

            return com;
        }

        public Matrix GetWorldMatrix()
        {
            // Row-vector order: scale by _size, then the orientation of primitive 0 (the only
            // primitive added), then the body orientation, then translation to the body position.
            return Matrix.CreateScale(_size) * 
                _skin.GetPrimitiveLocal(0).Transform.Orientation * 
                _body.Orientation * 
                Matrix.CreateTranslation(_body.Position);
        }

        public class physController : Controller
        {
            private Body body0;

            public Vector3 Force
            {
                get { return this.force0; }
                set { this.force0 = value; }
            }

            public Vector3 force0 = Vector3.Zero;
            public Vector3 torque0 = Vector3.Zero;

            public physController()
            {
            }

            public void Initialize(Body body0)
            {
                // EnableController only registers with PhysicsSystem.CurrentPhysicsSystem when one
                // exists, so with no current system this controller is never stepped. body0 is
                // assigned afterwards, which is why UpdateController checks it for null.
                EnableController();
                this.body0 = body0;
            }

            public override void UpdateController(float dt)
            {
                if (this.body0 == null) { return; }

                // A nonzero force is reapplied on every step until the caller sets it back to
                // zero. The body is woken so the force has an effect even if it had gone to sleep.
                if (this.force0 != Vector3.Zero) 
                {
                    this.body0.AddWorldForce(this.force0);
                    if(!this.body0.IsActive) { body0.SetActive(); }
                }

                if (this.torque0 != Vector3.Zero) 
                {
                    body0.AddBodyTorque(this.torque0);
                    if(!this.body0.IsActive) { body0.SetActive(); }
                }
            }
        }
    }
}
