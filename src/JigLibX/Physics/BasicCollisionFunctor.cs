/*
 * Turns each detected contact into a CollisionInfo, but only if the collision event of every
 * non-null skin agrees to it. The skin with an owner is used as the primary side, and skin0 is
 * preferred when both have one. An accepted contact is appended to the list given at construction
 * and to the Collisions list of each skin that has an owner.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using JigLibX;
using JigLibX.Math;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Vehicles;

namespace JigLibX.Physics
{
    public class BasicCollisionFunctor : CollisionFunctor
    {
        /// <summary>
        /// Supplied by the caller and only appended to here; this class never clears it.
        /// </summary>
        private List<CollisionInfo> colls;

        public BasicCollisionFunctor(List<CollisionInfo> colls)
        {
            this.colls = colls;
        }

        public override unsafe void CollisionNotify(ref CollDetectInfo collDetectInfo,
			ref Vector3 dirToBody0, SmallCollPointInfo* pointInfos, int numCollPts)
        {
            CollisionInfo collInfo;
	        CollisionSkin skin0 = collDetectInfo.Skin0;
	        CollisionSkin skin1 = collDetectInfo.Skin1;

            if (skin0 != null && skin0.Owner != null)
	        {
		        bool processCollDetect = skin0.OnCollisionEvent(skin0, skin1);

		        if (skin1 != null)
		        {
			        // `&=` does not short-circuit, so skin1's handler always runs even after
			        // skin0's handler returned false.
			        processCollDetect &= skin1.OnCollisionEvent(skin1, skin0);
		        }

		        if (processCollDetect)
		        {
			        // given skin 0 is colliding with skin 1
			        collInfo = CollisionInfo.GetCollisionInfo(
				        collDetectInfo, dirToBody0, pointInfos, numCollPts);

			        colls.Add(collInfo);
			        skin0.Collisions.Add(collInfo);

			        // A skin without an owner is skipped, so it receives no record even though it
			        // took part in the event check.
			        if (skin1 != null && skin1.Owner != null)
			        {
				        skin1.Collisions.Add(collInfo);
			        }
		        }
	        }
	        else if (skin1 != null && skin1.Owner != null)
	        {
		        // given skin 1 is colliding with skin 0
                bool processCollDetect = skin1.OnCollisionEvent(skin1, skin0);

		        if (skin0 != null)
		        {
			        processCollDetect &= skin0.OnCollisionEvent(skin0, skin1);
		        }

		        if (processCollDetect)
		        {
			        // In this branch skin1 is the primary side, so the direction passed in is
			        // negated.
			        collInfo = CollisionInfo.GetCollisionInfo(
				        collDetectInfo, -dirToBody0, pointInfos, numCollPts);

			        colls.Add(collInfo);
			        skin1.Collisions.Add(collInfo);

			        if (skin0 != null && skin0.Owner != null)
			        {
				        skin0.Collisions.Add(collInfo);
			        }
		        }
	        }
	        else
	        {
		        // If neither skin has an owner, nothing is recorded.
		        Debug.WriteLine("Collision detected with both skin bodies null.");
	        }
        }
    }
}
