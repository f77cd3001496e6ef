/*
 * Narrow-phase test between a capsule and a heightmap that yields at most two contacts, one per
 * capsule endpoint. After the pair is ordered so index 0 is the capsule, the heightmap is sampled
 * under each endpoint in both the old and the new world poses. An endpoint counts when the lower
 * of its two heights is under the tolerance plus the radius. Each contact goes into a pooled,
 * pinned point buffer, and the normals of the contacting endpoints are summed and normalised into
 * one shared normal. The collision functor is then told once with all points.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Logging;
using JigLibX.Geometry;
using JigLibX.Math;

namespace JigLibX.Collision
{


    /// <summary>
    /// Holds no state of its own; all the work happens in CollDetect.
    /// </summary>
    public class CollDetectCapsuleHeightmap : DetectFunctor
    {

        public CollDetectCapsuleHeightmap()
            : base("CapsuleHeightmap", (int)Shape.SHAPE_CAPSULE, (int)Shape.SHAPE_HEIGHTMAP)
        {

        }

        /// <param name="collTolerance">dist < CollTol, an intersection is assumed </param>
        public override void CollDetect(CollDetectInfo infoOrig,
                                        float collTolerance,
                                        CollisionFunctor collisionFunctor)
        {
            CollDetectInfo info = infoOrig;

            // ensure 0 is the capsule and 1 is the heightmap 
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

            // These hold each owner's old position. Contact points are stored
            // relative to them, and a skin with no owner keeps world coordinates.
            Vector3 body0Pos = info.Skin0.Owner != null ? info.Skin0.Owner.OldPosition : Vector3.Zero;
            Vector3 body1Pos = info.Skin1.Owner != null ? info.Skin1.Owner.OldPosition : Vector3.Zero;

            Capsule capsule = info.Skin0.GetPrimitiveOldWorld(info.IndexPrim0) as Capsule;
            Capsule capsuleNew = info.Skin0.GetPrimitiveNewWorld(info.IndexPrim0) as Capsule;
            Heightmap heightmap = info.Skin1.GetPrimitiveOldWorld(info.IndexPrim1) as Heightmap;
            Heightmap heightmapNew = info.Skin1.GetPrimitiveNewWorld(info.IndexPrim1) as Heightmap;

            unsafe
            {
                // The pooled buffer is pinned for the pointer writes below and must be handed back
                // at the end.
                SmallCollPointInfo[] collPtInfo = DetectFunctor.SCPIStackAlloc();
                fixed (SmallCollPointInfo* pCollPt = collPtInfo)
                {


                    int numPts = 0;
                    Vector3 collPointNormAvg = Vector3.Zero;

                    // check the vertices
                    float heightStart;
                    float heightStartNew;

                    Vector3 heightmapEndNorm;
                    // The old-pose height from this call sets the penetration depth below, but its
                    // normal is thrown away because the next call overwrites heightmapEndNorm with
                    // the new-pose normal.
                    heightmap.GetHeightAndNormal(out heightStart, out heightmapEndNorm, capsule.Position);


                    heightmapNew.GetHeightAndNormal(out heightStartNew, out heightmapEndNorm, capsuleNew.Position);
                    // Taking the smaller of the old and new heights catches an endpoint that is
                    // near the surface in either pose. Example: radius 0.5, tolerance 0.05, old
                    // height 0.8 and new height 0.4 give min 0.4 < 0.55, so a contact is made with
                    // dist 0.5 - 0.8 = -0.3, a separation rather than a penetration.
                    if (MathHelper.Min(heightStartNew, heightStart) < (collTolerance + capsuleNew.Radius))
                    {
                        // swap the signs because it gives the normal to move 1 from 2
                        float dist = (capsule.Radius - heightStart);

                        // The contact point is the capsule's surface point nearest the ground: the
                        // start centre moved one radius against the new-pose normal.
                        Vector3 pos = capsule.Position - (capsule.Radius * heightmapEndNorm);
                        // Keeps the pointer write within ten entries; with only two endpoint
                        // checks, numPts reaches at most 2 here.
                        if (numPts < 10)
                        {
                            pCollPt[numPts++] = new SmallCollPointInfo(pos - body0Pos,
                                                                       pos - body1Pos, dist);
                        }
                        collPointNormAvg += heightmapEndNorm;
                    }

                    // The same test repeats for the other end of the capsule's axis, using the old
                    // and new end points from GetEnd.
                    Vector3 capsuleEnd = capsule.GetEnd();
                    Vector3 capsuleEndNew = capsuleNew.GetEnd();
                    float heightEnd;
                    float heightEndNew;
                    heightmap.GetHeightAndNormal(out heightEnd, out heightmapEndNorm, capsuleEnd);
                    heightmapNew.GetHeightAndNormal(out heightEndNew, out heightmapEndNorm, capsuleEndNew);
                    if (MathHelper.Min(heightEndNew, heightEnd) < (collTolerance + capsuleNew.Radius))
                    {
                        // swap the signs because it gives the normal to move 1 from 2
                        float dist = (capsule.Radius - heightEnd);
                        Vector3 pos = capsuleEnd - (capsule.Radius * heightmapEndNorm);
                        if (numPts < 10)
                        {
                            pCollPt[numPts++] = new SmallCollPointInfo(pos - body0Pos,
                                                                       pos - body1Pos, dist);
                        }
                        collPointNormAvg += heightmapEndNorm;
                    }

                    // When neither endpoint is in range nothing is reported, but the pooled buffer
                    // is still handed back after the fixed block.
                    if (numPts > 0)
                    {
                        // normalise normal...
                        JiggleMath.NormalizeSafe(ref collPointNormAvg);

                        collisionFunctor.CollisionNotify(ref info, ref collPointNormAvg, pCollPt, numPts);
                    }
                }
                DetectFunctor.FreeStackAlloc(collPtInfo);
            }
        }

    }




}
