/*
 * Holds a material's elasticity and static and dynamic roughness as plain public fields of a value
 * type.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    public struct MaterialProperties
    {
        public float Elasticity;
        public float StaticRoughness;
        public float DynamicRoughness;
        public MaterialProperties(float e, float sr, float dr)
        {
            Elasticity = e;
            StaticRoughness = sr;
            DynamicRoughness = dr;
        }
        /// <summary>
        /// Returns a new instance with all three fields at zero.
        /// </summary>
        public static MaterialProperties Unset
        {
            get
            {
                return new MaterialProperties();

            }
        }
    }
}
