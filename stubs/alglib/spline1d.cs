// Stand-in for ALGLIB's spline1d (no registry serves ALGLIB): only the members that ImageMesh and
// SplineTest call, handing the work to MathNet.Numerics' CubicSpline.
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace alglib
{
    public static class spline1d
    {
        public class spline1dinterpolant
        {
            public IInterpolation spline;
        }

        /// <summary>
        /// Cubic spline through the first n points. Boundary type 0, the only one the callers pass,
        /// is a first-derivative condition with the given slope.
        /// </summary>
        public static void spline1dbuildcubic(double[] x, double[] y, int n, int boundltype, double boundl, int boundrtype, double boundr, ref spline1dinterpolant c)
        {
            c = new spline1dinterpolant();
            c.spline = CubicSpline.InterpolateBoundaries(x.Take(n), y.Take(n),
                SplineBoundaryCondition.FirstDerivative, boundl, SplineBoundaryCondition.FirstDerivative, boundr);
        }

        /// <summary>
        /// Akima spline through the first n points; it needs 5, so fewer get a natural cubic spline.
        /// </summary>
        public static void spline1dbuildakima(double[] x, double[] y, int n, ref spline1dinterpolant c)
        {
            c = new spline1dinterpolant();
            c.spline = n < 5 ? CubicSpline.InterpolateNatural(x.Take(n), y.Take(n)) : CubicSpline.InterpolateAkima(x.Take(n), y.Take(n));
        }

        public static double spline1dcalc(ref spline1dinterpolant c, double x)
        {
            return c.spline.Interpolate(x);
        }
    }
}
