/*
 * Each test builds a MainForm through the Gui helpers and loads generated pictures as layers. It
 * then changes controls, raises their handlers by name, takes a shot of the GL view and compares
 * sampled pixels with the colours the layer layout predicts. TwoLayers gives the first two tests
 * the same stack of A under B. Every test disposes its form through using.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// The look of overlapping layers read back from the GL view: A (400 x 300) under B
    /// (200 x 100), both red on the left half, blue on the right, green along the top.
    /// At (150, 50) B is blue and A red.
    /// </summary>
    public class LookTests
    {
        /// <summary>
        /// Each layer is read from selected_image_layer right after its load, so the test depends
        /// on a load selecting the layer it adds; B is loaded second and lies over A.
        /// </summary>
        static MainForm TwoLayers(out ImageLayer a, out ImageLayer b)
        {
            MainForm form = Gui.Start();
            form.loadNewImageTexture(Gui.Picture(400, 300));
            a = form.selected_image_layer;
            form.loadNewImageTexture(Gui.Picture(200, 100));
            b = form.selected_image_layer;
            return form;
        }

        [Fact]
        public void OpacityInvertAndEdgesChangeTheSelectedLayer()
        {
            ImageLayer a, b;
            using (MainForm form = TwoLayers(out a, out b))
            {
                // x = 150 is in B's right half (100 to 199), so blue shows, while A, 400 wide,
                // would show red there.
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(Gui.Shot(form), 150, 50).ToArgb());

                // At half opacity, blue over red mixes to about 255 / 2 ≈ 127 in both R and B,
                // inside the 120 to 135 window.
                form.transparency_bar.Value = 50;
                Gui.Click(form, "transparency_bar_Scroll");
                Color half = Gui.Pixel(Gui.Shot(form), 150, 50);
                Assert.InRange(half.R, 120, 135);
                Assert.InRange(half.B, 120, 135);

                // Opacity goes back to full before inverting so the check sees a pure colour: blue
                // (0, 0, 255) inverts to yellow (255, 255, 0); the second invert restores blue for
                // the edge checks.
                form.transparency_bar.Value = 100;
                Gui.Click(form, "transparency_bar_Scroll");
                Gui.Click(form, "invert_button_Click");
                Assert.Equal(Color.Yellow.ToArgb(), Gui.Pixel(Gui.Shot(form), 150, 50).ToArgb());
                Gui.Click(form, "invert_button_Click");

                Gui.Get<TrackBar>(form, "edges_bar").Value = 200;
                Gui.Click(form, "edges_bar_Scroll");
                // A bar value of 200 is expected to land as 2 in the layer's edges field.
                Assert.Equal(2, b.edges);
                Bitmap shot = Gui.Shot(form);
                // B's right border has faded to A's red; its middle is still blue
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(shot, 199, 50).ToArgb());
                // Nine pixels in from the border, the fade is partial, so both A's red and B's
                // blue contribute.
                Color inside = Gui.Pixel(shot, 190, 50);
                Assert.True(inside.R > 0 && inside.B > 0);
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(shot, 150, 50).ToArgb());
            }
        }

        [Fact]
        public void SelectedOnTopAndMagicLensShowTheLowerLayer()
        {
            ImageLayer a, b;
            using (MainForm form = TwoLayers(out a, out b))
            {
                // The second thumbnail is expected to select A, the first layer loaded.
                Gui.Call(Gui.Thumbnails(form)[1], "PerformClick");
                Assert.Same(a, form.selected_image_layer);
                CheckBox on_top = Gui.Get<CheckBox>(form, "check_selected_on_top");
                // With selected-on-top checked, selecting A lifts it over B, so (150, 50) turns
                // red; unchecking restores the load order and blue.
                Assert.True(on_top.Checked);
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(Gui.Shot(form), 150, 50).ToArgb());
                on_top.Checked = false;
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(Gui.Shot(form), 150, 50).ToArgb());

                // a disc of A around the cursor, radius 20 px of A's image
                Gui.Get<CheckBox>(form, "check_magiclens").Checked = true;
                form.magic_lens_radius = 20;
                int h = Gui.Get<OpenTK.GLControl>(form, "gl_control").Height;
                // The mouse y is given as h - 50, the view height minus the target, so the lens
                // centres on the same spot the shot samples at (150, 50).
                Gui.Call(form, "glControl1_MouseMove", null, Gui.Mouse(form, MouseButtons.None, 150, h - 50));
                Bitmap shot = Gui.Shot(form);
                // (150, 40) is 10 px from the lens centre, inside the radius of 20, so A's red
                // shows; (150, 75) is 25 px away, outside it, so B's blue remains.
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(shot, 150, 40).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(shot, 150, 75).ToArgb());
            }
        }

        [Fact]
        public void SplineSmoothedMeshDrawsTheWarpedLayer()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                Gui.Drag(form, 100, 100, 60, 80);
                Gui.Drag(form, 300, 100, 340, 60);
                form.spline_smooth_numericUpDown.Value = 3;
                Gui.Get<CheckBox>(form, "check_show_grid").Checked = true;
                Bitmap shot = Gui.Shot(form);
                // The layer's mesh is expected to have 10 columns, and a smoothing factor of 3
                // gives 10 * 3 = 30 smoothed columns.
                Assert.Equal(30, form.selected_image_layer.image_mesh.smooth_grid.GetLength(0));
                // the points' spots of the picture are under their circles
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(shot, 60, 85).ToArgb());
                // The end spot (340, 60) came from (300, 100) in the picture's right half, so blue
                // is expected there after the warp.
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(shot, 340, 65).ToArgb());
            }
        }
    }
}
