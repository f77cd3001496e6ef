/*
 * Narrow-phase test between a sphere and a heightmap that reports at most one contact. After
 * ordering the pair so index 0 is the sphere, it decides whether there is contact from the new
 * poses only. The contact itself is built from the old sphere centre and the old-pose height,
 * combined with the new-pose surface normal. A single stack-local point is then passed to the
 * collision functor.
 */
using System;
using System.Linq;
using JigLibX.Geometry;
using JigLibX.Logging;
using JigLibX.Math;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    public class CollDetectSphereHeightmap : DetectFunctor
    {
        public CollDetectSphereHeightmap()
            : base("SphereHeightmap", (int)Shape.SHAPE_SPHERE, (int)Shape.SHAPE_HEIGHTMAP)
        {

        }

        /// <param name="collTolerance">dist < CollTol, an intersection is assumed </param>
        public override unsafe void CollDetect(CollDetectInfo infoOrig,
                                        float collTolerance,
                                        CollisionFunctor collisionFunctor)
        {
            CollDetectInfo info = infoOrig;

            // ensure 0 is the sphere and 1 is the heightmap 
            if (info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0).Type ==
                Type1)
            {
                // swap
                CollisionSkin tmpskin = info.Skin0;
                info.Skin0 = info.Skin1;
                info.Skin1 = tmpskin;

                int tmpind = info.IndexPrim0;
                info.IndexPrim0 = info.IndexPrim1;
                info.IndexPrim1 = tmpind;
            }

            Vector3 body0Pos = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 body1Pos = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Sphere sphere = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Sphere;
            Sphere sphereNew = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Sphere;
            Heightmap heightmap = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Heightmap;
            Heightmap heightmapNew = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Heightmap; 
            
            float heightmapNewHeight;
            Vector3 heightmapNewOutNormal;
            heightmapNew.GetHeightAndNormal(out heightmapNewHeight, out heightmapNewOutNormal, sphereNew.Position);
            // There is contact when the new centre's height is under the radius plus the
            // tolerance. Example: radius 1, tolerance 0.05 and height 0.9 < 1.05 pass; if the
            // old-pose height is 0.8, dist becomes 1 - 0.8 = 0.2 of penetration.
            if (heightmapNewHeight < (collTolerance + sphereNew.Radius))
            {
                
                float phi = heightmap.GetHeight(sphere.Position);
                float dist = (sphere.Radius - phi);       // swap the signs because it gives the normal to move 1 from 2

                // This is the point on the sphere closest to the surface: one radius from the old
                // centre, against the new-pose normal.
                Vector3 position = sphere.Position - (sphere.Radius * heightmapNewOutNormal);
                SmallCollPointInfo collPtInfo = new SmallCollPointInfo(position - body0Pos, position - body1Pos, dist);

                // The point lives on this method's stack, so its address is valid only during this
                // call; the count of 1 tells the functor how many entries to read.
                collisionFunctor.CollisionNotify(ref info, ref heightmapNewOutNormal, &collPtInfo, 1);

            }
        }
    }
}
