/*
 * Adds an extension that turns a ZenbeLio Vector3 into System.Numerics.Vector3, casting each
 * component to float.
 */
using ZenbeLio.VectorMath;

namespace MileRia.Util
{
    public static class MathExtention
    {
        public static System.Numerics.Vector3 ToNumericsV3(this Vector3 v)
        {    
            return new System.Numerics.Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }
    }
}
