/*
 * Box given by an origin point plus height, width and length; Volume is their product, so 2 × 3 ×
 * 4 gives 24.
 */
namespace WeatherDemo
{
    using Microsoft.Xna.Framework;

    public struct Box
    {
        public Vector3 Origin;
        public float H;
        public float W;
        public float L;

        public Box(Vector3 origin, float h, float w, float l)
        {
            Origin = origin;
            H = h;
            W = w;
            L = l;
        }

        public float Volume()
        {
            return H * W * L;
        }
    }
}
