/*
 * Groups two float parameters, a and b, with an iteration count for BeierNeelyDeform.
 */
namespace BeierNeelyDeform
{
    public struct Beier_Neely_Parameter_Struct
    {
        public float a, b;
        public int iterations;
    }
}
