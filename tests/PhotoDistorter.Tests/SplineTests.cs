using System.Drawing;
using Xunit;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// ImageMesh's spline smoothing through the alglib stand-in: 2 points a side take the cubic
    /// spline, 3 and 4 a natural one, 5 and more Akima's.
    /// </summary>
    public class SplineTests
    {
        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(10)]
        public void SmoothedGridKeepsItsCornersAndFollowsTheCurve(int dim)
        {
            ImageMesh mesh = new ImageMesh(0, new Point(dim, dim), new Point(300, 300));
            // bend the middle column (or, with 2, move one corner) to the right by 30
            mesh.grid[dim / 2, dim / 2].X += 30;
            VecF2D[,] smooth = new VecF2D[dim * 3, dim * 3];
            for (int x = 0; x < dim * 3; x++)
                for (int y = 0; y < dim * 3; y++)
                    smooth[x, y] = new VecF2D();

            mesh.createSplineSmoothedGrid(ref mesh.grid, ref smooth, 3);

            int last = dim * 3 - 1;
            Assert.Equal(0, smooth[0, 0].X, 0.001);
            Assert.Equal(300, smooth[last, 0].X, 0.001);
            Assert.Equal(300, smooth[last, last].Y, 0.001);
            Assert.Equal(mesh.grid[0, dim - 1].Y, smooth[0, last].Y, 0.001);

            // along the bottom row the samples rise steadily from 0 to 300
            for (int x = 1; x <= last; x++)
                Assert.True(smooth[x, 0].X > smooth[x - 1, 0].X);
            if (dim > 2)
            {
                // the sample nearest the moved point is pushed right, well short of 30
                int s = (int)System.Math.Round((dim / 2) * (last / (double)(dim - 1)));
                float straight = 300f * s / last;
                Assert.InRange(smooth[s, s].X - straight, 10, 31);
                Assert.InRange(smooth[s, 0].X - straight, -1, 1);
            }
        }
    }
}
