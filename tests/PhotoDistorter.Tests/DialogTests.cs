/*
 * Exercises the lens settings, magic lens and handle colour dialogs on a live MainForm. It calls
 * the form's private handlers through Gui's reflection helpers and checks its fields and rendered
 * pixels. Modal message boxes and the colour dialog are answered by Gui's timers while the handler
 * runs. Gui.Start deletes the saved lens file, so each started form begins without saved lenses.
 * The lens test then opens a plain second MainForm to read back what the first one saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// The Extras dialogs: lenses, magic lens and control handles.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Clicks a menu handler, then picks the dialog it opened from all open forms by Name;
        /// Single throws if no form, or more than one, has that name.
        /// </summary>
        static Form Open(MainForm form, string handler, string name)
        {
            Gui.Click(form, handler);
            return Application.OpenForms.Cast<Form>().Single(f => f.Name == name);
        }

        [Fact]
        public void LensSettingsMakeRenameAndApplyALensThatBowsTheLayer()
        {
            using (MainForm form = Gui.Start())
            {
                // Two layers are loaded so that the selected, newest layer is not the list's last
                // entry, as the assertion below checks.
                form.loadNewImageTexture(Gui.Picture(400, 300));
                form.loadNewImageTexture(Gui.Picture(400, 300));
                ImageLayer layer = form.selected_image_layer;
                Assert.NotSame(layer, Gui.Layers(form).Last());
                // two points, then their circles dragged apart: a rigid warp with no pre-alignment shift
                Gui.Drag(form, 100, 100, 100, 100);
                Gui.Drag(form, 300, 200, 300, 200);
                // These two drags start on the circles just made and move each 40 px outward, to
                // (60, 100) and (340, 200); their midpoint stays at the picture centre (200, 150).
                Gui.Drag(form, 100, 100, 60, 100);
                Gui.Drag(form, 300, 200, 340, 200);
                // Still two destinations: the later drags moved existing points instead of adding
                // new ones.
                Assert.Equal(2, layer.points_destination.Count);
                Form dialog = Open(form, "lensSettingsToolStripMenuItem_Click", "ControlForm_LensSettings");
                // Without a lens on the layer, the coefficient box is disabled.
                Assert.False(Gui.Get<TextBox>(dialog, "lens2_text").Enabled);

                Gui.Click(dialog, "new_lens_button_Click");
                Assert.Equal(new[] { "no lens", "lens_2" }, form.lenses_listBox.Items.Cast<string>());
                Assert.Equal("lens_2", layer.lens.name);

                Gui.Get<TextBox>(dialog, "lens2_text").Text = "-0.3";
                // The typed value is committed by the Return key handler, not by editing the text.
                Gui.Call(dialog, "lens2_text_KeyDown", null, new KeyEventArgs(Keys.Return));
                Assert.Equal(-0.3f, layer.lens.lens2);
                // the selected layer keeps its own settings: its lens, and no mode (apply clears them)
                Assert.Equal("lens_2", form.lenses_listBox.SelectedItem);
                Assert.False(form.checkaffine.Checked || form.checksimilar.Checked || form.checkrigid.Checked || form.checkbeier.Checked);
                // the corners, one half diagonal from the centre, come 30 % nearer to it (within a
                // pixel: the points' origins land on texels, so the pre-alignment shifts a little)
                Assert.Equal(200 - 200 * 0.7, layer.image_mesh.grid[0, 0].X, 1.0);
                Assert.Equal(150 - 150 * 0.7, layer.image_mesh.grid[0, 0].Y, 1.0);
                Assert.Equal(200 + 200 * 0.7, layer.image_mesh.grid[9, 9].X, 1.0);
                Assert.Equal(150 + 150 * 0.7, layer.image_mesh.grid[9, 9].Y, 1.0);

                TrackBar lens3 = Gui.Get<TrackBar>(dialog, "lens3_trackbar");
                lens3.Value = 100;
                // A trackbar value of 100 is expected to give a lens3 of 0.1, leaving lens2 as it
                // was.
                Gui.Click(dialog, "lens3_trackbar_Scroll");
                Assert.Equal(0.1f, layer.lens.lens3);
                Assert.Equal(-0.3f, layer.lens.lens2);

                Gui.Get<TextBox>(dialog, "lens_name_text").Text = "wide";
                Gui.Click(dialog, "save_lens_button_Click");
                Assert.Equal("wide", form.lenses_listBox.Items[1]);

                Gui.Get<TextBox>(dialog, "lens3_text").Text = "abc";
                // Non-numeric text makes apply show "invalid value" and keeps the layer's previous
                // lens3.
                Assert.Equal("invalid value", Gui.AnswerMessageBox(() => Gui.Click(dialog, "apply_button_Click")));
                Assert.Equal(0.1f, layer.lens.lens3);
                Gui.Click(dialog, "close_button_Click");
            }

            // kept in Data/lenses.XML
            using (MainForm form = new MainForm())
            {
                // Built without Gui.Start, which would delete the lens file, so this form loads
                // the lens saved under its new name.
                Lens wide = form.lenses_data.lenses.Cast<Lens>().Single(l => l.name == "wide");
                Assert.Equal(-0.3f, wide.lens2);
                Assert.Equal(0.1f, wide.lens3);
            }
        }

        [Fact]
        public void MagicLensSettingsSetRadiusAndAlphaAndRefuseText()
        {
            using (MainForm form = Gui.Start())
            {
                Form dialog = Open(form, "MagicLensMenuItem_Click", "ControlForm_MagicLensSettings");
                TextBox radius = Gui.Get<TextBox>(dialog, "radius_text"), alpha = Gui.Get<TextBox>(dialog, "alpha_text");
                Assert.Equal("300", radius.Text);
                Assert.Equal("0.5", alpha.Text);

                radius.Text = "100";
                alpha.Text = "0.25";
                Gui.Click(dialog, "set_button_Click");
                Assert.Equal(100, form.magic_lens_radius);
                Assert.Equal(0.25f, form.magic_lens_alpha);

                radius.Text = "abc";
                // A non-numeric radius brings up a message box and leaves the last applied radius
                // of 100.
                Assert.NotNull(Gui.AnswerMessageBox(() => Gui.Click(dialog, "set_button_Click")));
                Assert.Equal(100, form.magic_lens_radius);
                Gui.Click(dialog, "close_button_Click");
                Assert.True(dialog.IsDisposed);
            }
        }

        [Fact]
        public void HandlesTakeTheChosenColourAndGetFat()
        {
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(400, 300));
                Gui.Drag(form, 100, 100, 100, 100);
                // the cursor's own circle away from the handle
                Gui.Call(form, "glControl1_MouseMove", null, Gui.Mouse(form, MouseButtons.None, 300, 100));
                Gui.AnswerDialog(() => Gui.Click(form, "handleColorToolStripMenuItem_Click"), d =>
                {
                    ((ColorDialog)d).Color = Color.Magenta;
                    // The colour is set on the CommonDialog object itself, then its OK button,
                    // found by private field name, is pressed.
                    Gui.Get<Button>(d, "okButton").PerformClick();
                });
                Assert.Equal(Color.Magenta.ToArgb(), form.handle_color.ToArgb());
                // Counts magenta pixels in the 40 x 40 square centred on the handle at (100, 100).
                Func<int> magenta = () =>
                {
                    Bitmap shot = Gui.Shot(form);
                    int n = 0;
                    for (int x = 80; x < 120; x++)
                        for (int y = 80; y < 120; y++)
                            n += Gui.Pixel(shot, x, y).ToArgb() == Color.Magenta.ToArgb() ? 1 : 0;
                    return n;
                };
                int thin = magenta();
                Assert.True(Gui.Near(Gui.Shot(form), 110, 100, Color.Magenta), "on the circle");
                Gui.Click(form, "fatthinHandlesToolStripMenuItem_Click");
                int fat = magenta();
                // Fat handles must cover more than one and a half times the thin count; for thin =
                // 40, fat must exceed 60.
                Assert.True(fat > thin * 3 / 2, thin + " " + fat);
                Gui.Click(form, "fatthinHandlesToolStripMenuItem_Click");
                // A second click toggles the handles back, and the thin drawing is expected to
                // give the same count again.
                Assert.Equal(thin, magenta());
            }
        }
    }
}
