using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// Defines a rectangle in 2 dimensions with an origin and two edge endpoints.
    /// </summary>
    public struct Rectangle
    {
        public Vector3 Origin;
        public Vector3 Edge0;
        public Vector3 Edge1;

        /// <summary>
        /// Creates a new rectangle with the specified origin, and two edge endpoints.
        /// </summary>
        public Rectangle(Vector3 origin, Vector3 edge0, Vector3 edge1)
        {
            Origin = origin;
            Edge0 = edge0;
            Edge1 = edge1;
        }

        /// <summary>
        /// Edge0 and Edge1 act as offsets from Origin. Values of t0 and t1 in 0..1 stay inside the
        /// shape, and (0.5, 0.5) gives its centre.
        /// </summary>
        public Vector3 GetPoint(float t0, float t1)
        {
 	        return Origin + t0 * Edge0 + t1 * Edge1;
        }
    }
}
