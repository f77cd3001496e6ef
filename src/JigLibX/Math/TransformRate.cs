/*
 * Pairs a linear velocity with an angular velocity vector, which Transform.ApplyTransformRate uses
 * to move Position by Velocity * dt and to rotate about the normalized AngularVelocity by its
 * length times dt. Add sums both vectors component by component, in a returning form and a ref/out
 * form.
 */
using System;
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    public struct TransformRate
    {
        public Vector3 Velocity;
        public Vector3 AngularVelocity;

        public TransformRate(Vector3 velocity, Vector3 angularVelocity)
        {
            this.Velocity = velocity;
            this.AngularVelocity = angularVelocity;
        }

        /// <summary>
        /// The default struct, so both vectors are zero; a new value is made on every get.
        /// </summary>
        public static TransformRate Zero
        {
            get
            {
                return new TransformRate();
            }
        }

        public static TransformRate Add(TransformRate rate1, TransformRate rate2)
        {
            TransformRate rate = new TransformRate();
            Vector3.Add(ref rate1.Velocity, ref rate2.Velocity, out rate.Velocity);
            Vector3.Add(ref rate1.AngularVelocity, ref rate2.AngularVelocity, out rate.AngularVelocity);

            return rate;
        }

        /// <summary>
        /// Assigning both fields of result fully sets the out parameter, so no new struct is needed
        /// first.
        /// </summary>
        public static void Add(ref TransformRate rate1, ref TransformRate rate2, out TransformRate result)
        {
            Vector3.Add(ref rate1.Velocity, ref rate2.Velocity, out result.Velocity);
            Vector3.Add(ref rate1.AngularVelocity, ref rate2.AngularVelocity, out result.AngularVelocity);
        }
    }
}
