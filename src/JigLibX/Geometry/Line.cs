/*
 * Line and Ray each hold an origin and a direction, and GetOrigin(t) returns Origin + t * Dir;
 * Segment holds an origin and a Delta to its far end, so GetPoint(0) is Origin and GetPoint(1)
 * equals GetEnd(). No method normalizes the direction or clamps t, so the shapes differ only in
 * their field names and in what callers take them to mean.
 */
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    public struct Line
    {
        public Vector3 Origin;
        public Vector3 Dir;

        public Line(Vector3 origin, Vector3 dir)
        {
            this.Origin = origin;
            this.Dir = dir;
        }

        /// <summary>
        /// Built component by component: Origin (1,0,0), Dir (0,2,0) and t = 3 give (1,6,0). A
        /// negative t gives a point behind the origin.
        /// </summary>
        public Vector3 GetOrigin(float t)
        {
            return new Vector3(this.Origin.X + t * this.Dir.X, this.Origin.Y + t * this.Dir.Y, this.Origin.Z + t * this.Dir.Z);
        }
    }

    public struct Ray
    {
        public Vector3 Origin;
        public Vector3 Dir;

        public Ray(Vector3 origin, Vector3 dir)
        {
            this.Origin = origin;
            this.Dir = dir;
        }

        /// <summary>
        /// Same formula as Line.GetOrigin; t is not limited to zero or more here.
        /// </summary>
        public Vector3 GetOrigin(float t)
        { 
            return new Vector3(this.Origin.X + t * this.Dir.X, this.Origin.Y + t * this.Dir.Y, this.Origin.Z + t * this.Dir.Z);
        }
                
    }

    public struct Segment
    {
        public Vector3 Origin;
        public Vector3 Delta;

        public Segment(Vector3 origin, Vector3 delta)
        {
            this.Origin = origin;
            this.Delta = delta;
        }

        /// <summary>
        /// Scales Delta by t and then adds Origin, writing into the out value: Origin (0,0,0),
        /// Delta (4,0,2) and t = 0.5 give (2,0,1).
        /// </summary>
        public void GetPoint(float t, out Vector3 point)
        {
            point = new Vector3(t * this.Delta.X, t * this.Delta.Y, t * this.Delta.Z);

            point.X += this.Origin.X;
            point.Y += this.Origin.Y;
            point.Z += this.Origin.Z;

        }

        public Vector3 GetPoint(float t)
        {
            Vector3 point = new Vector3(t * this.Delta.X, t * this.Delta.Y, t * this.Delta.Z);

            point.X += this.Origin.X;
            point.Y += this.Origin.Y;
            point.Z += this.Origin.Z;

            return point;
        }

        /// <summary>
        /// Equal to GetPoint(1), the point Origin + Delta.
        /// </summary>
        public Vector3 GetEnd()
        {
            return new Vector3(this.Delta.X + this.Origin.X, this.Delta.Y + this.Origin.Y, this.Delta.Z + this.Origin.Z);
        }

    }
}
