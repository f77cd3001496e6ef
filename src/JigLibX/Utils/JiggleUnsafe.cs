using JigLibX.Math;
using Microsoft.Xna.Framework;

namespace JigLibX.Utils
{
    public unsafe sealed class JiggleUnsafe
    {

        /// <summary>
        /// Static method to return a float from a Vector3, based on an index
        /// </summary>
        static public float Get(ref Vector3 vec, int index)
        {
            // Index 0, 1 and 2 give X, Y and Z. Nothing checks the range, so the index must stay
            // within 0-2.
            fixed (Vector3* p = &vec)
            {
                return *((float*)p + index);
            }
        }

        static public float Get(Vector3 vec, int index)
        {
            // The parameter is a local copy, so its address can be taken without fixed.
            Vector3* p = &vec;
            return *((float*)p + index);
        }

        /// <summary>
        /// Static method to return a Vector3 from a Matrix, based on an index
        /// </summary>
        static public Vector3 Get(Matrix mat, int index)
        {
            float* p = &mat.M11;
            // The offset is index floats, then index Vector3s more, 4*index floats in all. Index 0
            // gives M11..M13, 1 gives M21..M23, 3 gives M41..M43. The index must stay within 0-3.
            p += index;
            return ((Vector3*)p)[index];
        }

        /// <summary>
        /// Static method to return a Vector3 from a Matrix, based on an index
        /// </summary>
        static public Vector3 Get(ref Matrix mat, int index)
        {
            fixed (float* p = &mat.M11)
            {
                // Same 4*index float offset as the by-value overload: the first three values of
                // the given row.
                return ((Vector3*)(p + index))[index];
            }
        }

        /// <summary>
        /// Static method to return a Vector3 from a Matrix, based on an index
        /// </summary>
        static public void Get(ref Matrix mat, int index, out Vector3 vec)
        {
            fixed (float* p = &mat.M11)
            {
                vec = ((Vector3*)(p + index))[index];
            }
        }
    }
}
