/*
 * Builds a physics-driven character: a Character body with one capsule collision skin, a mass of
 * 1, rotation locked, gravity on and freezing off, then enabled in the physics system. The
 * constructor attaches the skin to the body before calling SetMass, because SetMass reads its mass
 * properties from Skin.
 */
namespace Soldavia
{
    using JigLibX.Collision;
    using JigLibX.Geometry;
    using JigLibX.Math;
    using JigLibX.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    internal class CharacterObject : DrawableGameComponent
    {
        private Character _character;
        private Body _body;
        private CollisionSkin _skin;

        public Character CharacterBody
        {
            get
            {
                return _character;
            }
            set
            {
                _character = value;
            }
        }
        public Body Body
        {
            get
            {
                return _body;
            }
        }
        public CollisionSkin Skin
        {
            get
            {
                return _skin;
            }
        }

        /// <summary>
        /// Treats the skin's primitives as a solid of the given total mass. Gives the body the
        /// inertia about the centre of mass, and returns that centre in skin-local coordinates.
        /// </summary>
        private Vector3 SetMass(float mass)
        {
            PrimitiveProperties primitiveProperties = new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid, PrimitiveProperties.MassTypeEnum.Mass, mass);

            float m;
            Vector3 com;
            Matrix it, itCoM;

            Skin.GetMassProperties(primitiveProperties, out m, out com, out it, out itCoM);

            Body.BodyInertia = itCoM;
            Body.Mass = m;

            return com;
        }

        public CharacterObject(Game game, Vector3 position)
            : base(game)
        {
            _body = new Character();
            _skin = new CollisionSkin(_body);

            Capsule capsule = new Capsule(Vector3.Zero, Matrix.CreateRotationX(MathHelper.PiOver2), 16.6f, 2.0f);
            _skin.AddPrimitive(capsule, (int)MaterialTable.MaterialID.NotBouncyNormal);
            _body.CollisionSkin = _skin;

            // The body is placed at position plus the centre of mass, and the skin is shifted by
            // minus that offset. The capsule's origin therefore lands at the requested position
            // while the body's origin sits at the centre of mass.
            Vector3 com = SetMass(1.0f);
            _body.MoveTo(position + com, Matrix.Identity);
            _skin.ApplyLocalTransform(new Transform(-com, Matrix.Identity));

            // A zero inverse inertia means infinite rotational inertia, so applied torques cannot
            // spin the character.
            _body.SetBodyInvInertia(0.0f, 0.0f, 0.0f);

            CharacterBody = _body as Character;

            _body.ApplyGravity = true;
            _body.AllowFreezing = false;
            _body.EnableBody();
        }

    }
}
