/*
 * Detects contact between a sphere and a plane primitive for the collision system and reports at
 * most one contact point. It orders the pair so the sphere comes first, then measures the sphere
 * center's distance to the plane at the old and new positions. It returns early when neither
 * distance is within the radius plus the tolerance. Otherwise it reports the penetration depth at
 * the old position, using the plane's old normal.
 */
#region Using Directives
using System;
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Math;
using Primitive = JigLibX.Geometry.Primitive;
using Plane = JigLibX.Geometry.Plane;
#endregion


namespace JigLibX.Collision
{
   /// <summary>
   /// Class for testing collisions between sphere's and planes.
   /// </summary>
   public class CollDetectSpherePlane : DetectFunctor
    {       
        /// <summary>
        /// Registers under the Sphere and Plane type pair, which can arrive in either order.
        /// </summary>
        public CollDetectSpherePlane() : base("SpherePlane", (int)JPrimitiveType.Sphere, (int)JPrimitiveType.Plane)
        { }

        /// <summary>
        /// One-off test for collision between two primitives.
        /// </summary>
        public override unsafe void CollDetect(CollDetectInfo info, float collTolerance,
            CollisionFunctor collisionFunctor)
        {
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type == (int)JPrimitiveType.Plane)
            {
                // need to flip round: plane normal only points out facing
                // one way
                CollisionSkin tmp = info.Skin0;
                info.Skin0 = info.Skin1;
                info.Skin1 = tmp;

                int tmpi = info.IndexPrim0;
                info.IndexPrim0 = info.IndexPrim1;
                info.IndexPrim1 = tmpi;
            }

            // Contact offsets are taken relative to each owner's old position; a skin without an
            // owner uses the world origin.
            Vector3 pos0Orig = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 pos1Orig = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Sphere sphereOld = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Sphere;
            Sphere sphereNew = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Sphere;
            Plane planeOld = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Plane;
            Plane planeNew = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Plane;

            Matrix planeInvTransNew = planeNew.InverseTransformMatrix;
            Matrix planeInvTransOld = planeOld.InverseTransformMatrix;
            Vector3 spherePosOldInPlaneSpace = Vector3.Transform(
                sphereOld.Position, planeInvTransOld);
            Vector3 spherePosNewInPlaneSpace = Vector3.Transform(
                sphereNew.Position, planeInvTransNew);

            float distOld = Distance.PointPlaneDistance(spherePosOldInPlaneSpace, planeOld);
            float distNew = Distance.PointPlaneDistance(spherePosNewInPlaneSpace, planeNew);

            // Example: with radius 1 and tolerance 0.05, distances of 1.2 and 1.5 give a minimum
            // of 1.2, which is above 1.05, so no contact is reported.
            if (System.Math.Min(distNew, distOld)
                > collTolerance + sphereNew.Radius)
            {
                return;
            }

            // Positive when the sphere overlaps the plane: radius 1 with the old center 0.8 from
            // the plane gives a depth of 0.2.
            float dist = sphereOld.Radius - distOld;

            // The point on the sphere's surface nearest the plane, one radius back along the plane
            // normal from the old center.
            Vector3 bodyPosOldInPlane = sphereOld.Position
                - sphereOld.Radius * planeOld.Normal;

            SmallCollPointInfo collPtInfo = new SmallCollPointInfo(
                bodyPosOldInPlane - pos0Orig, bodyPosOldInPlane - pos1Orig, dist);

            // The method is unsafe so that the address of the contact held on the stack can be
            // passed as a one-element array.
            collisionFunctor.CollisionNotify(ref info, ref planeOld.normal, &collPtInfo, 1);
        }
    }

}
