/*
 * Ties a JigLibX rigid body shaped as one solid sphere to a game component, with a nested
 * controller that pushes a set world force and body torque into that body each physics step. The
 * constructor builds body and skin, derives mass and inertia from the sphere, places the body,
 * shifts the skin by the centre of mass, enables the body and only then binds the controller.
 * Callers move the sphere by setting the controller's force or torque and render it through
 * GetWorldMatrix.
 */
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Math;

namespace Soldavia
{
    public class SphereActor : DrawableGameComponent
    {

        #region Declaration
        private Vector3 position;
        private float _radius;
        private physController controller;

        public physController BodyController
        {
            get
            {
                return controller;
            }
        }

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
        #endregion 

        #region Constructor
        public SphereActor(Game game, Vector3 position, float radius)
            : base(game)
        {
            this.position = position;
            _radius = radius;


            //physics
            controller = new physController();

            _body = new Body();
            _skin = new CollisionSkin(this.Body);
            _body.CollisionSkin = _skin;

            Sphere boundingsphere = new Sphere(Vector3.Zero, radius);
            _skin.AddPrimitive(boundingsphere, (int)JigLibX.Geometry.MaterialTable.MaterialID.NotBouncyNormal);

            // SetMass reads the skin's primitives, so it must run after the sphere is added; its
            // returned centre of mass offsets the skin two lines below.
            Vector3 com = SetMass(1.0f);

            _body.MoveTo(position, Matrix.Identity);
            _skin.ApplyLocalTransform(new Transform(-com, Matrix.Identity));
            Body.EnableBody();

            controller.Initialize(_body);
        }
        #endregion

        #region Setting Positions and Physics
        private Vector3 SetMass(float mass)
        {

            PrimitiveProperties primitiveProperties = new PrimitiveProperties(
            PrimitiveProperties.MassDistributionEnum.Solid,
            PrimitiveProperties.MassTypeEnum.Mass, mass);

            // GetMassProperties yields total mass, centre of mass, inertia about the origin and
            // inertia about the centre of mass; only the last inertia is applied, and the first
            // output becomes the body's mass.
            float junk; Vector3 com; Matrix it, itCoM;
            Skin.GetMassProperties(primitiveProperties, out junk, out com, out it, out itCoM);
            Body.BodyInertia = itCoM;
            Body.Mass = junk;
            return com;
        }

        public Matrix GetWorldMatrix()
        {
            // The radius times 0.065 gives a uniform scale, so a radius of 10 scales by 0.65; the
            // primitive's local orientation is applied before the body's orientation and
            // translation.
            return (Matrix.CreateScale(_radius * 0.065f)) *
                       (_skin.GetPrimitiveLocal(0).Transform.Orientation) *
                       Body.Orientation *
                       (Matrix.CreateTranslation(Body.Position));
        }
        #endregion 

        #region PhysController Class
        public class physController : Controller
        {
            public Vector3 force0 = new Vector3();
            public Vector3 torque0 = new Vector3();

            private Body body0;

            public Vector3 Force
            {
                get { return force0; }
                set { force0 = value; }
            }

            public physController()
                : base()
            {
            }

            public void Initialize(Body body0)
            {
                this.EnableController();
                this.body0 = body0;
            }

            /// <summary>
            /// dt is unused; a nonzero force or torque is reapplied every step until set back to
            /// zero, and a sleeping body is woken so the push takes effect. Until Initialize binds
            /// a body, nothing happens.
            /// </summary>
            public override void UpdateController(float dt)
            {
                if (body0 == null)
                {
                    return;
                }
                if (force0 != Vector3.Zero)
                {
                    body0.AddWorldForce(force0);
                    if (!body0.IsActive)
                    {
                        body0.SetActive();
                    }
                }
                if (torque0 != Vector3.Zero)
                {
                    body0.AddBodyTorque(torque0);
                    if (!body0.IsActive)
                    {
                        body0.SetActive();
                    }
                }
            }
        }

        #endregion 


    }
}
