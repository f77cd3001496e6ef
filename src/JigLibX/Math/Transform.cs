using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    /// <summary>
    /// Position plus an Orientation matrix that is expected to hold only a rotation, since
    /// Vector3.Transform also applies any translation in it.
    /// </summary>
    public struct Transform
    {
        /// <summary>
        /// Given delta transform by rate, apply it to this one.
        /// </summary>
        public void ApplyTransformRate(ref TransformRate rate, float dt)
        {
            // apply the transform rate over deltaT
            // s + v * dt
            // R(w * dt) * R
            // q1(w * dt) * q1
            // p1+w*(p-p1)*dt + v*dt

            Vector3 deltaPos; 
            // Position moves by Velocity*dt. For example, velocity (2,0,0) and dt 0.5 add 1 to X.
            Vector3.Multiply(ref rate.Velocity,dt,out deltaPos);
            Vector3.Add(ref this.Position, ref deltaPos, out this.Position);

            // trick for small angular velocity
            Vector3 angularVelocity = rate.AngularVelocity;
            // The length of the angular velocity is the rate in radians per second, and its
            // direction is the axis. A zero rate is skipped to avoid dividing by zero. A length of
            // 2 with dt 0.25 turns 0.5 rad.
            float angle = angularVelocity.Length();

            if (angle > 0f)
            {
                Vector3.Divide(ref angularVelocity, angle,out angularVelocity);
                angle *= dt;
                Matrix Rw;
                Matrix.CreateFromAxisAngle(ref angularVelocity, angle, out Rw);
                // With XNA row vectors, Orientation*Rw applies the existing orientation first,
                // then the step about the axis.
                Matrix.Multiply(ref this.Orientation, ref Rw, out this.Orientation);
            }
        }

        /// <summary>
        /// By-value overload with the same math as the ref version; the rate is a copy.
        /// </summary>
        public void ApplyTransformRate(TransformRate rate, float dt)
        {
            // apply the transform rate over deltaT
            // s + v * dt
            // R(w * dt) * R
            // q1(w * dt) * q1
            // p1+w*(p-p1)*dt + v*dt

            Vector3 deltaPos;
            Vector3.Multiply(ref rate.Velocity, dt, out deltaPos);
            Vector3.Add(ref this.Position, ref deltaPos, out this.Position);

            // trick for small angular velocity
            Vector3 angularVelocity = rate.AngularVelocity;
            float angle = angularVelocity.Length();

            if (angle > 0f)
            {
                Vector3.Divide(ref angularVelocity, angle, out angularVelocity);
                angle *= dt;
                Matrix Rw;
                Matrix.CreateFromAxisAngle(ref angularVelocity, angle, out Rw);
                Matrix.Multiply(ref this.Orientation, ref Rw, out this.Orientation);
            }
        }

        public static Transform operator *(Transform lhs, Transform rhs)
        {
            Transform result;
            Multiply(ref lhs, ref rhs, out result);
            return result;
        }

        /// <summary>
        /// transform maths...
        /// compose transform D = B*A
        ///
        /// x_d = R_B (x_A) + x_B
        /// R_d = R_B * R_A
        /// </summary>
        public static Transform Multiply(Transform lhs, Transform rhs)
        {
            Transform transform = new Transform();

            // rhs.Orientation*lhs.Orientation applies rhs's rotation, then lhs's. The position is
            // lhs rotating rhs's position, plus lhs's position. With lhs at (1,0,0) turned 90°
            // about Y and rhs at (0,0,1), the result is at (2,0,0). Swapping the operands changes
            // the result.
            Matrix.Multiply(ref rhs.Orientation, ref lhs.Orientation, out transform.Orientation);
            Vector3.Transform(ref rhs.Position, ref lhs.Orientation, out transform.Position);
            Vector3.Add(ref lhs.Position, ref transform.Position, out transform.Position);

            return transform;
        }

        /// <summary>
        /// transform maths...
        /// compose transform D = B*A
        ///
        /// x_d = R_B (x_A) + x_B
        /// R_d = R_B * R_A
        /// </summary>
        public static void Multiply(ref Transform lhs, ref Transform rhs, out Transform result)
        {
            result = new Transform();
            
            // Same composition as the by-value Multiply, written into result.
            Matrix.Multiply(ref rhs.Orientation, ref lhs.Orientation, out result.Orientation);
            Vector3.Transform(ref rhs.Position, ref lhs.Orientation, out result.Position);
            Vector3.Add(ref lhs.Position, ref result.Position, out result.Position);
        }

        public static Transform Identity
        {
            get
            {
                return new Transform(Vector3.Zero, Matrix.Identity);
            }
        }

        public Transform(Vector3 position, Matrix orientation)
        {
            this.Position = position;
            this.Orientation = orientation;
        }

        public Vector3 Position;
        public Matrix Orientation;
    }
}
