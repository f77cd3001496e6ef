using Microsoft.Xna.Framework;
using JigLibX.Physics;

namespace Soldavia
{
    /// <summary>
    /// Player body: walks at DesiredVelocity and jumps while it touches something.
    /// </summary>
    public class Character : Body
    {
        /// <summary>
        /// Upward speed of a jump, the same as the ball's (about 48 units high under gravity 150).
        /// </summary>
        private const float JumpSpeed = 120f;

        private bool doJump;

        /// <summary>
        /// Horizontal velocity the character keeps in each step; the vertical part is left to gravity and jumps.
        /// </summary>
        public Vector3 DesiredVelocity { get; set; }

        /// <summary>
        /// Asks for a jump in the next step; it happens only if the character touched something in the last one.
        /// </summary>
        public void DoJump()
        {
            doJump = true;
        }

        public override void AddExternalForces(float dt)
        {
            Vector3 velocity = Velocity;
            velocity.X = DesiredVelocity.X;
            velocity.Z = DesiredVelocity.Z;
            if (doJump && CollisionSkin.Collisions.Count > 0)
                velocity.Y = JumpSpeed;
            doJump = false;
            Velocity = velocity;
        }
    }
}
