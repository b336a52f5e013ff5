/*
 * Checks layer loading, control-point editing, panning, zooming, key handling, thumbnail
 * reordering and deletion, and the grid dialog on a live MainForm, through Gui's reflection
 * helpers and rendered screenshots. Coordinates given to Gui.Drag and Gui.Pixel are GL coordinates
 * with the origin at the bottom left; the helpers flip them against the control or bitmap height.
 * Gui.Picture's images are red on the left half and blue on the right, with a lime band over the
 * top tenth of rows, so the colour at a known pixel shows placement and orientation. Steps within
 * a test depend on their order, as points, selection and the view carry over from one call to the
 * next.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// Loading layers, control points, the view, thumbnails, the grid and the look of a layer,
    /// through a real MainForm.
    /// </summary>
    public class LayerTests
    {
        [Fact]
        public void LoadImageAndDropEachAddALayerDrawnUpright()
        {
            using (MainForm form = Gui.Start())
            {
                string a = Gui.Picture(200, 100), b = Gui.Picture(100, 100);
                // Both paths go into the file name box quoted and space separated, so one dialog
                // returns two files; each becomes a layer with a thumbnail.
                Gui.AnswerFileDialog(form, () => Gui.Click(form, "loadImageToolStripMenuItem_Click"), "\"" + a + "\" \"" + b + "\"");
                Assert.Equal(2, Gui.Layers(form).Count);
                Assert.Equal(2, Gui.Thumbnails(form).Length);

                DataObject drop = new DataObject(DataFormats.FileDrop, new[] { Gui.Picture(300, 200) });
                Gui.Call(form, "gl_control_DragDrop", null, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.Equal(3, Gui.Layers(form).Count);
                // The newest layer heads the list and becomes the selected one.
                Assert.Same(Gui.Layers(form).First(), form.selected_image_layer);

                // the dropped layer is on top: green band at its top, red left and blue right below
                Bitmap shot = Gui.Shot(form);
                // Worked: the 300 x 200 picture's lime rows 0 to 19 sit at GL y 180 to 199 when it
                // is drawn 1:1 from the view origin, so lime at y 195 means it is not flipped; x
                // 50 and x 250 lie on either side of its 150 px colour split.
                Assert.Equal(Color.Lime.ToArgb(), Gui.Pixel(shot, 50, 195).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(shot, 50, 50).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), Gui.Pixel(shot, 250, 50).ToArgb());
                // its thumbnail is upright too
                Bitmap thumb = (Bitmap)Gui.Thumbnails(form)[0].Image;
                // Index 0 is the dropped layer's thumbnail; pixel row 2 from its top should fall
                // in the lime band.
                Assert.Equal(Color.Lime.ToArgb(), thumb.GetPixel(40, 2).ToArgb());

                // A missing file produces a message naming the path and adds no layer.
                string message = Gui.AnswerMessageBox(() => form.loadNewImageTexture("/no/such/file.png"));
                Assert.Contains("/no/such/file.png", message);
                Assert.Equal(3, Gui.Layers(form).Count);
            }
        }

        [Fact]
        public void ClickAddsAPointDragMovesItRightClickDeletesIt()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                ImageLayer layer = form.selected_image_layer;

                // A single drag both adds a point at the press, as its origin, and sets its
                // destination at the release.
                Gui.Drag(form, 100, 150, 130, 170);
                Assert.Single(layer.points_origin);
                Assert.Equal(100, layer.points_origin.First.Value.X, 1.0);
                Assert.Equal(150, layer.points_origin.First.Value.Y, 1.0);
                Assert.Equal(130, layer.points_destination.First.Value.X, 1);
                Assert.Equal(170, layer.points_destination.First.Value.Y, 1);
                // in grid units: 400 px over 9 cells
                Assert.Equal(100 / (400 / 9f), layer.points_in_raster.First.Value.X, 0.05);

                // a second point (pre-alignment has moved the picture by the first point's move
                // of (30, 20), so the click lands on pixel (270, 80)), then its circle dragged
                // further
                Gui.Drag(form, 300, 100, 320, 100);
                // Starting on the second point's circle, this drag moves that destination instead
                // of adding a third point.
                Gui.Drag(form, 320, 100, 330, 60);
                Assert.Equal(2, layer.points_origin.Count);
                Assert.Equal(330, layer.points_destination.Last.Value.X, 1);
                Assert.Equal(60, layer.points_destination.Last.Value.Y, 1);
                // rigid warp: the crosses follow the circles, the picture moves with them
                Assert.Equal(330, layer.points_current.Last.Value.X, 1);

                // A right click on the first point's circle, now at (130, 170), deletes that
                // point; the remaining origin is the second one at x 270, and its raster entry
                // goes with it.
                Gui.Drag(form, 130, 170, 130, 170, MouseButtons.Right);
                Assert.Single(layer.points_origin);
                Assert.Equal(270, layer.points_origin.First.Value.X, 1.0);
                Assert.Single(layer.points_in_raster);
            }
        }

        [Fact]
        public void PanZoomAndKeysKeepTheHandlesOnTheImage()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                ImageLayer layer = form.selected_image_layer;
                Gui.Drag(form, 100, 100, 100, 100);

                // pan from empty space
                Gui.Drag(form, 600, 500, 650, 520);
                // The drag starts outside the picture and away from the handle, so it pans: the
                // camera moves opposite to the 50, 20 px drag.
                Assert.Equal(-50, form.viewport_display_info.camera_position.X, 1);
                Assert.Equal(-20, form.viewport_display_info.camera_position.Y, 1);

                // zoom in about the cursor at (300, 200): that world point stays under it
                int h = Gui.Get<OpenTK.GLControl>(form, "gl_control").Height;
                Gui.Call(form, "glControl1_MouseMove", null, Gui.Mouse(form, MouseButtons.None, 300, h - 200));
                // One wheel notch, delta 120, is expected to take the zoom to 1.1.
                Gui.Call(form, "MouseWheelAction", null, Gui.Mouse(form, MouseButtons.None, 300, h - 200).WithDelta(120));
                Assert.Equal(1.1f, form.viewport_display_info.zoom_factor, 3);
                // Worked: with the camera at (-50, -20), view point (300, 200) showed world (250,
                // 180) before the zoom, and the same world point must map there after it.
                VecF2D world = layer.viewportSpaceToTextureSpace(new VecF2D(300, 200), form.viewport_display_info);
                Assert.Equal(250, world.X, 0.01);
                Assert.Equal(180, world.Y, 0.01);

                // the handle is drawn where its point lies on the image
                VecF2D handle = layer.textureSpaceToViewPortSpace(layer.points_destination.First.Value, form.viewport_display_info);
                // Hovering over the handle's view position should report the point as fractions of
                // the picture, 100 / 400 and 100 / 300.
                Gui.Call(form, "glControl1_MouseMove", null, Gui.Mouse(form, MouseButtons.None, handle.X, h - handle.Y));
                VecF2D picked = Gui.Get<VecF2D>(form, "mouse_on_texture_point");
                Assert.Equal(100 / 400f, picked.X, 0.01);
                Assert.Equal(100 / 300f, picked.Y, 0.01);

                // arrows shift every destination; A toggles the opacity
                Message message = new Message();
                object[] up = { message, Keys.Up };
                // ProcessCmdKey returns true for a consumed arrow key, and Up moves the
                // destination 1 px up in GL coordinates.
                Assert.True((bool)Gui.Call(form, "ProcessCmdKey", up));
                Assert.Equal(101, layer.points_destination.First.Value.Y, 1);
                Gui.Call(form, "ProcessCmdKey", message, Keys.Left);
                Assert.Equal(99, layer.points_destination.First.Value.X, 1);
                // A drops the layer's alpha to 0 and moves the transparency bar with it; pressed
                // again, it restores 1.
                Gui.Call(form, "ProcessCmdKey", message, Keys.A);
                Assert.Equal(0, layer.alpha);
                Assert.Equal(0, form.transparency_bar.Value);
                Gui.Call(form, "ProcessCmdKey", message, Keys.A);
                Assert.Equal(1, layer.alpha);
            }
        }

        [Fact]
        public void ThumbnailsSelectReorderAndDeleteLayers()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture());
                ImageLayer first = form.selected_image_layer;
                first.alpha = 0.3f;
                form.loadNewImageTexture(Gui.Picture());
                ImageLayer second = form.selected_image_layer;

                // Thumbnails follow the layer order, newest first, so index 1 is the first layer;
                // selecting it shows its alpha of 0.3 as 30 on the bar.
                Gui.Call(Gui.Thumbnails(form)[1], "PerformClick");
                Assert.Same(first, form.selected_image_layer);
                Assert.Equal(30, form.transparency_bar.Value);

                // Press, move and release in the button's own coordinates, with the button as
                // sender, shifting it dy px down.
                void DragThumbnail(int index, int dy)
                {
                    Button b = Gui.Thumbnails(form)[index];
                    Gui.Call(form, "thumbButtonMouseDown", b, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                    Gui.Call(form, "thumbButtonMouseMove", b, new MouseEventArgs(MouseButtons.Left, 1, 10, 10 + dy, 0));
                    Gui.Call(form, "thumbButtonMouseUp", b, new MouseEventArgs(MouseButtons.Left, 1, 10, 10 + dy, 0));
                }

                // drag the top thumbnail below the other one
                DragThumbnail(0, 120);
                Assert.Equal(new[] { first, second }, Gui.Layers(form));

                // A right button release on a thumbnail asks "delete layer"; Yes removes that
                // layer and its thumbnail.
                string question = Gui.AnswerMessageBox(() =>
                    Gui.Call(form, "thumbButtonMouseUp", Gui.Thumbnails(form)[0], new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0)), "Yes");
                Assert.Equal("delete layer", question);
                Assert.Equal(new[] { second }, Gui.Layers(form));
                Assert.Single(Gui.Thumbnails(form));

                // with the last layer deleted the controls still work
                Gui.AnswerMessageBox(() =>
                    Gui.Call(form, "thumbButtonMouseUp", Gui.Thumbnails(form)[0], new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0)), "Yes");
                Assert.Empty(Gui.Layers(form));
                Gui.Click(form, "transparency_bar_Scroll");
                Gui.Click(form, "invert_button_Click");

                // dropped just below a thumbnail above it, or just above one below it, a layer
                // lands right after or before that one (thumbnails lie 105 px apart)
                ImageLayer[] l = Enumerable.Range(0, 4).Select(i => { form.loadNewImageTexture(Gui.Picture()); return form.selected_image_layer; }).Reverse().ToArray();
                // l is reversed so it matches the list order, newest first: [l0, l1, l2, l3] at 0,
                // 105, 210 and 315 px. Worked: l3 dragged up 200 px ends at 115, just below l1, so
                // it lands after l1. Then l0 dragged down 195 px ends at 195, just above l3 at
                // 210, so it lands before l3.
                DragThumbnail(3, -200);
                Assert.Equal(new[] { l[0], l[1], l[3], l[2] }, Gui.Layers(form));
                DragThumbnail(0, 195);
                Assert.Equal(new[] { l[1], l[0], l[3], l[2] }, Gui.Layers(form));
            }
        }

        [Fact]
        public void SetGridDrawsThatGridAndRefusesLessThanTwo()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                // The grid box is checked so the grid lines are drawn for the screenshot.
                Gui.Get<CheckBox>(form, "check_show_grid").Checked = true;
                Gui.Click(form, "setGridToolStripMenuItem_Click");
                Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.Name == "SetGridForm");
                Assert.Equal("10", Gui.Get<TextBox>(dialog, "x_dimension_text").Text);

                Gui.Get<TextBox>(dialog, "x_dimension_text").Text = "4";
                Gui.Get<TextBox>(dialog, "y_dimension_text").Text = "3";
                Gui.Click(dialog, "set_grid_button_Click");
                Assert.Equal(new Point(4, 3), form.selected_image_layer.image_mesh.grid_dim);
                // red lines at x = 0, 133, 267, 400 and y = 0, 150, 300 (seen on the blue half)
                Bitmap shot = Gui.Shot(form);
                // Red lines show only on the blue half, so the checks sit right of x 200: lines
                // are found near x 267 and near y 150, while x 230 lies between lines.
                Assert.True(Gui.Near(shot, 267, 75, Color.Red));
                Assert.True(Gui.Near(shot, 300, 150, Color.Red));
                Assert.False(Gui.Near(shot, 230, 75, Color.Red));

                Gui.Get<TextBox>(dialog, "x_dimension_text").Text = "1";
                // A dimension below two is refused with this text, and non-numeric text with some
                // message; the layer keeps its 4 x 3 grid either way.
                Assert.Equal("dimension has to be at least 2", Gui.AnswerMessageBox(() => Gui.Click(dialog, "set_grid_button_Click")));
                Gui.Get<TextBox>(dialog, "x_dimension_text").Text = "abc";
                Assert.NotNull(Gui.AnswerMessageBox(() => Gui.Click(dialog, "set_grid_button_Click")));
                Assert.Equal(new Point(4, 3), form.selected_image_layer.image_mesh.grid_dim);
                Gui.Click(dialog, "close_button_Click");
            }
        }
    }
}
