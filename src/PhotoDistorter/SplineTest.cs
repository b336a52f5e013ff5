/*
 * Builds two cubic splines over a shared parameter t through five sample points, one for x and one
 * for y, and draws them from the constructor with immediate-mode GL, so a current GL context is
 * needed. It draws the control polygon as thick pink lines, then the curve as thin green segments
 * sampled along t.
 */
using System.Drawing;
using OpenTK.Graphics.OpenGL;
namespace PhotoDistorter
{
	class SplineTest
	{
		public SplineTest()
		{
			//--------------------------------------------
			//------------ spline1d begin
			double[] x = new double[0];
			double[] y = new double[0];
			double[] t = new double[0];
			int n = 0;

			//
			// Sample 1D spline construction
			//
			// We use cubic splines in x and y over the parameter t
			// to interpolate a set of five points
			//
			alglib.spline1d.spline1dinterpolant s1 = default(alglib.spline1d.spline1dinterpolant);
			alglib.spline1d.spline1dinterpolant s2 = default(alglib.spline1d.spline1dinterpolant);
			// Build spline
			n = 5;
			t = new double[n];
			t[0] = 0.0; t[1] = 1.0; t[2] = 2.0; t[3] = 3.0;t[4]=4.0;
			x = new double[n];
			x[0] = 50; x[1] = 100; x[2] = 200; x[3] = 150; x[4] = 80;
			y = new double[n];
			y[0] = 90; y[1] = 60; y[2] = 30; y[3] = 120; y[4] = 150;
			
			// Both splines use the same t knots, so the pair (x(t), y(t)) traces a 2D curve
			// through the points in order.
			alglib.spline1d.spline1dbuildcubic(t, x, n, 0, 1.0, 0, -1.0, ref s1);
			alglib.spline1d.spline1dbuildcubic(t, y, n, 0, 1.0, 0, -1.0, ref s2);

			GL.LineWidth(7);
			// Lines mode draws independent pairs, so each inner point is sent twice to join the
			// segments.
			GL.Begin(BeginMode.Lines);
				GL.Color3(Color.HotPink);
				GL.Vertex2(x[0], y[0]);
				GL.Vertex2(x[1], y[1]);
				
				GL.Vertex2(x[1], y[1]);
				GL.Vertex2(x[2], y[2]);

				GL.Vertex2(x[2], y[2]);
				GL.Vertex2(x[3], y[3]);
				
				GL.Vertex2(x[3], y[3]);
				GL.Vertex2(x[4], y[4]);
			GL.End();
			GL.LineWidth(3);
			GL.Begin(BeginMode.Lines);
			GL.Color3(Color.Green);
			// c runs 0, 0.25 … 3.75, giving 16 segments; the last ends at c+0.25 = 4, the final
			// point. 0.25 is exact in binary, so the sum does not drift.
			for (double c = t[0]; c < t[4]; c+=0.25)
			{
				GL.Vertex2(alglib.spline1d.spline1dcalc(ref s1, c), alglib.spline1d.spline1dcalc(ref s2, c));
				GL.Vertex2(alglib.spline1d.spline1dcalc(ref s1, c+0.25), alglib.spline1d.spline1dcalc(ref s2, c+0.25));
			}
			GL.End();
		}
	}
}
