/*
 * Holds restitution plus static and dynamic friction as one value type; the constructor takes them
 * in that order.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    public struct MaterialPairProperties
    {
        public float Restitution;
        public float StaticFriction;
        public float DynamicFriction;
        public MaterialPairProperties(float r, float sf, float df)
        {
            Restitution = r;
            DynamicFriction = df;
            StaticFriction = sf;
        }
    }
}
