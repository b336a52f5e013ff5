/*
 * These tests load a 400 x 300 picture, drag points from spots on it to destination circles and
 * switch warp modes through checkboxes, buttons and menu items. Distance sums how far each point's
 * current position lies from its destination. Copy snapshots a grid, Difference measures the
 * largest gap between two grids, and Folded looks for flipped cells. Two tests also call the MLS
 * precomputation and the Beier-Neely deform directly on small inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// The warp modes and pre-alignment on a layer with three points dragged apart.
    /// </summary>
    public class WarpTests
    {
        /// <summary>
        /// Each drag presses on a spot of the picture and releases at that spot's destination,
        /// which adds one point per drag to the layer just loaded.
        /// </summary>
        static ImageLayer ThreePoints(MainForm form)
        {
            form.loadNewImageTexture(Gui.Picture(400, 300));
            Gui.Drag(form, 100, 100, 60, 80);
            Gui.Drag(form, 300, 100, 340, 60);
            Gui.Drag(form, 200, 250, 220, 290);
            return form.selected_image_layer;
        }

        static float Distance(ImageLayer layer)
        {
            // Pairs current and destination points in list order and sums their Euclidean gaps. A
            // point at (60, 83) with its circle at (60, 80) adds 3, and 0 means every point
            // reached its circle.
            return layer.points_current.Zip(layer.points_destination, (c, d) => (float)Math.Sqrt((c.X - d.X) * (c.X - d.X) + (c.Y - d.Y) * (c.Y - d.Y))).Sum();
        }

        static VecF2D[,] Copy(VecF2D[,] grid)
        {
            // Array.Clone copies the cells without cloning them, so each cell is replaced by its
            // own clone below. Later modes then can't change the saved grid through shared cells.
            VecF2D[,] copy = (VecF2D[,])grid.Clone();
            foreach (int x in Enumerable.Range(0, grid.GetLength(0)))
                foreach (int y in Enumerable.Range(0, grid.GetLength(1)))
                    copy[x, y] = grid[x, y].clone();
            return copy;
        }

        static float Difference(VecF2D[,] a, VecF2D[,] b)
        {
            // Cast flattens both grids in the same element order, so cells at matching indices are
            // paired. The result is the largest |dx| + |dy| over all cells, and Max throws when
            // the grids are empty.
            return a.Cast<VecF2D>().Zip(b.Cast<VecF2D>(), (p, q) => Math.Abs(p.X - q.X) + Math.Abs(p.Y - q.Y)).Max();
        }

        static bool Folded(VecF2D[,] g)
        {
            for (int x = 0; x < g.GetLength(0) - 1; x++)
                for (int y = 0; y < g.GetLength(1) - 1; y++)
                {
                    // a and b are the cell's edges along x and along y from its [x, y] corner.
                    // Their cross product is positive while the cell keeps its orientation: a =
                    // (1, 0) and b = (0, 1) give 1, but swapped edges give -1 and a collapsed cell
                    // gives 0, and either counts as folded.
                    VecF2D a = g[x + 1, y] - g[x, y], b = g[x, y + 1] - g[x, y];
                    if (a.X * b.Y - a.Y * b.X <= 0)
                        return true;
                }
            return false;
        }

        [Fact]
        public void MlsModesPutEachPointsSpotUnderItsCircle()
        {
            using (MainForm form = Gui.Start())
            {
                ImageLayer layer = ThreePoints(form);
                int h = Gui.Get<OpenTK.GLControl>(form, "gl_control").Height;
                VecF2D[][,] grids = new VecF2D[3][,];
                CheckBox[] boxes = { form.checkaffine, form.checksimilar, form.checkrigid };
                for (int mode = 0; mode < 3; mode++)
                {
                    boxes[mode].Checked = true;
                    // The three boxes are expected to set distort_mode to 2, 3 and 4 in turn.
                    Assert.Equal(mode + 2, layer.distort_mode);
                    for (int i = 0; i < 3; i++)
                    {
                        VecF2D circle = layer.points_destination.ElementAt(i);
                        // Moving the mouse onto each circle should pick the texture coordinate of
                        // that point's origin, normalised by the picture size. The tolerance of
                        // 0.02 allows about 8 px in x and 6 px in y.
                        Gui.Call(form, "glControl1_MouseMove", null, Gui.Mouse(form, MouseButtons.None, circle.X, h - circle.Y));
                        VecF2D picked = Gui.Get<VecF2D>(form, "mouse_on_texture_point");
                        Assert.Equal(layer.points_origin.ElementAt(i).X / 400, picked.X, 0.02);
                        Assert.Equal(layer.points_origin.ElementAt(i).Y / 300, picked.Y, 0.02);
                    }
                    grids[mode] = Copy(layer.image_mesh.grid);
                }
                // Each pair of modes must place some grid vertex more than 5 px apart.
                Assert.True(Difference(grids[0], grids[1]) > 5);
                Assert.True(Difference(grids[0], grids[2]) > 5);
                Assert.True(Difference(grids[1], grids[2]) > 5);
            }

            // an inflexible region gives its grid columns the mean of their weights
            double[,] raster = { { 0, 100, 200 }, { 0, 50, 0 } }, points = { { 10, 150, 90 }, { 20, 30, 80 } };
            MlsDistort.MLS_Struct plain = MlsDistort.MLSDistort.preComputeMLSRigid(raster, points);
            // The region {0, 1} groups the first two of the three points. For each of the three
            // raster columns k, their two weights are replaced by their mean, and the weight of
            // point 2 is left as it was.
            MlsDistort.MLS_Struct region = MlsDistort.MLSDistort.preComputeMLSRigid(raster, points, new[] { new[] { 0, 1 } });
            for (int k = 0; k < 3; k++)
            {
                Assert.Equal((plain.w[k, 0] + plain.w[k, 1]) / 2, region.w[k, 0]);
                Assert.Equal((plain.w[k, 0] + plain.w[k, 1]) / 2, region.w[k, 1]);
                Assert.Equal(plain.w[k, 2], region.w[k, 2]);
            }
        }

        [Fact]
        public void AffineNeedsThreePointsAndLeavesTheLayerUnwarpedWithTwo()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                form.checkaffine.Checked = true;
                Gui.Drag(form, 100, 100, 60, 80);
                Gui.Drag(form, 300, 100, 340, 60);
                ImageLayer layer = form.selected_image_layer;
                // Two points are too few for an affine fit, so no MLS data is built and the raster
                // is only translated: corners [0, 0] and [9, 9] share one offset.
                Assert.Null(layer.mls_struct.p);
                // the raster as it was, only moved as a whole
                VecF2D move = layer.image_mesh.grid[0, 0] - layer.image_mesh.grid_at_start[0, 0];
                VecF2D far = layer.image_mesh.grid[9, 9] - layer.image_mesh.grid_at_start[9, 9];
                Assert.Equal(move.X, far.X, 0.01);
                Assert.Equal(move.Y, far.Y, 0.01);
                Gui.Drag(form, 200, 230, 220, 270);
                // The third point makes the affine fit possible, and three pairs are matched
                // exactly, so the distance falls to 0.
                Assert.NotNull(layer.mls_struct.p);
                Assert.Equal(0, Distance(layer), 0.01);
            }
        }

        [Fact]
        public void BeierNeelyComesNearerWithMoreIterationsAndTheExtraOne()
        {
            using (MainForm form = Gui.Start())
            {
                ImageLayer layer = ThreePoints(form);
                // a and b are typed in before the mode is switched on, so the first pass already
                // uses 50 and 1.
                Gui.Get<TextBox>(form, "beier_neely_parameter_a_text").Text = "50";
                Gui.Get<TextBox>(form, "beier_neely_parameter_b_text").Text = "1";
                form.checkbeier.Checked = true;
                float one = Distance(layer);
                form.beier_neely_numericUpDown.Value = 5;
                float five = Distance(layer);
                Gui.Click(form, "distortButton_Click");
                float six = Distance(layer);
                // one > 1 checks that there was a gap to close. Five iterations must at least
                // halve it, and the button's extra pass must shrink it again.
                Assert.True(one > 1 && five < one / 2 && six < five, one + " " + five + " " + six);
                // The extra pass from the button is expected to leave the stored iteration count
                // at 5.
                Assert.Equal(5, layer.beier_neely_parameter.iterations);
                Assert.Equal(50, layer.beier_neely_parameter.a);
                Assert.False(Folded(layer.image_mesh.grid));

                // with no points the deform adds nothing
                VecF2D[,] grid = Copy(layer.image_mesh.grid), moved = Copy(grid);
                // With both point lists empty, moved must come back equal to grid.
                BeierNeelyDeform.BeierNeelyDistort.applyBeierNeelyDistort(ref grid, ref moved, new LinkedList<VecF2D>(), new LinkedList<VecF2D>(), 50, 1);
                Assert.Equal(0, Difference(grid, moved));
            }
        }

        [Fact]
        public void CustomEnergyMovesThePointsTowardTheCirclesWithoutFolding()
        {
            using (MainForm form = Gui.Start())
            {
                ImageLayer layer = ThreePoints(form);
                // Unchecking rigid leaves no warp mode, which gives the unwarped baseline
                // distance.
                form.checkrigid.Checked = false;
                float unwarped = Distance(layer);

                Gui.Click(form, "energy_button_Click");
                // One press of the energy button must already bring the points nearer their
                // circles.
                float button = Distance(layer);
                Assert.True(button < unwarped, unwarped + " " + button);

                Gui.Get<CheckBox>(form, "checkcustomenergy").Checked = true;
                Assert.Equal(DistortMode.energy_minimization, layer.distort_mode);
                Assert.True(Distance(layer) < button, button + " " + Distance(layer));
                Assert.False(Folded(layer.image_mesh.grid));
            }
        }

        [Fact]
        public void NoModeShowsTheImageUnwarpedAndShiftedOnlyWithPreAlignment()
        {
            using (MainForm form = Gui.Start())
            {
                ImageLayer layer = ThreePoints(form);
                form.checkrigid.Checked = false;
                Assert.Equal(DistortMode.no_distortion, layer.distort_mode);
                // moved by the mean point move
                float move_x = layer.points_destination.Zip(layer.points_origin, (d, o) => d.X - o.X).Average();
                Assert.True(Math.Abs(move_x) > 1);
                for (int x = 0; x < 10; x++)
                    Assert.Equal(layer.image_mesh.grid_at_start[x, 3].X + move_x, layer.image_mesh.grid[x, 3].X, 0.01);

                // The menu item is expected to turn pre-alignment off. The grid then returns
                // exactly to its start, and the last point's current x goes back to its origin.
                Gui.Click(form, "prealignmentToolStripMenuItem_Click");
                Assert.False(form.pre_alignment_on);
                Assert.Equal(0, Difference(layer.image_mesh.grid, layer.image_mesh.grid_at_start), 0.001);
                Assert.Equal(layer.points_origin.Last.Value.X, layer.points_current.Last.Value.X);
            }
        }
    }
}
