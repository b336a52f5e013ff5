using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// The start, projects, export, screenshot, help and exit, each through a real MainForm.
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void StartOpensTheWindowAndWritesTheLensFile()
        {
            using (MainForm form = Gui.Start())
            {
                Assert.True(Gui.Get<bool>(form, "loaded"));
                Assert.True(Gui.Get<OpenTK.GLControl>(form, "gl_control").Visible);
                Assert.Equal(new[] { "no lens" }, form.lenses_listBox.Items.Cast<string>());
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "lenses.XML")));
            }
        }

        [Fact]
        public void PlaceholderLayerTakesTheControlsBeforeAnyImage()
        {
            using (MainForm form = Gui.Start())
            {
                form.checkaffine.Checked = true;
                form.checkbeier.Checked = true;
                Gui.Get<CheckBox>(form, "checkcustomenergy").Checked = true;
                Gui.Click(form, "energy_button_Click");
                Gui.Click(form, "distortButton_Click");
                Gui.Click(form, "invert_button_Click");
                Gui.Click(form, "transparency_bar_Scroll");
                Gui.Click(form, "edges_bar_Scroll");
                Assert.Equal(-1, form.selected_image_layer.invert);
            }
        }

        [Fact]
        public void ProjectSavesAndLoadsBackThroughTheMenuAndTheStart()
        {
            string picture = Gui.Picture(400, 300);
            string dist = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dist");
            List<float> destinations;
            using (MainForm form = Gui.Start())
            {
                Gui.AnswerFileDialog(form, () => Gui.Click(form, "loadImageToolStripMenuItem_Click"), picture);
                Gui.Drag(form, 100, 100, 60, 80);
                Gui.Drag(form, 300, 100, 340, 60);
                Gui.Drag(form, 200, 250, 220, 290);
                form.checksimilar.Checked = true;
                form.selected_image_layer.alpha = 0.5f;
                destinations = form.selected_image_layer.points_destination.SelectMany(p => new[] { p.X, p.Y }).ToList();
                Gui.AnswerFileDialog(form, () => Gui.Click(form, "saveProjectToolStripMenuItem_Click"), dist);

                // the menu's load replaces what is there
                form.loadNewImageTexture(Gui.Picture());
                Gui.AnswerFileDialog(form, () => Gui.Click(form, "loadProjectToolStripMenuItem_Click"), dist);
                Assert.Single(Gui.Layers(form));
                Assert.Equal(3, form.selected_image_layer.points_origin.Count);
            }

            using (MainForm form = Gui.Start(dist))
            {
                ImageLayer layer = Gui.Layers(form).Single();
                Assert.Equal(picture, layer.image_load_path);
                Assert.Equal(DistortMode.mls_similar, layer.distort_mode);
                Assert.True(form.checksimilar.Checked);
                Assert.Equal(0.5f, layer.alpha);
                Assert.Equal(destinations, layer.points_destination.SelectMany(p => new[] { p.X, p.Y }));
                // the warp is applied again: the points sit on their circles
                Assert.Equal(destinations, layer.points_current.SelectMany(p => new[] { p.X, p.Y }));
            }
        }

        [Fact]
        public void ProjectWithAMissingImageSaysSoAndSkipsIt()
        {
            string dist = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dist");
            ProjectData project = new ProjectData();
            project.imagelayers_data.Add(new ImageLayerData { image_load_path = "/no/such/image.png", lens = new Lens() });
            using (var writer = new StreamWriter(dist))
                new System.Xml.Serialization.XmlSerializer(typeof(ProjectData)).Serialize(writer, project);

            using (MainForm form = Gui.Start())
            {
                string message = Gui.AnswerMessageBox(() => form.loadProject(dist));
                Assert.Contains("/no/such/image.png", message);
                Assert.Empty(Gui.Layers(form));

                // after such a load through the menu, or one of a file that is no project, the
                // view draws what is loaded next
                Gui.AnswerMessageBox(() => Gui.AnswerFileDialog(form, () => Gui.Click(form, "loadProjectToolStripMenuItem_Click"), dist));
                form.loadNewImageTexture(Gui.Picture());
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(Gui.Shot(form), 50, 50).ToArgb());
                File.WriteAllText(dist, "no project");
                Assert.Throws<InvalidOperationException>(() => Gui.AnswerFileDialog(form, () => Gui.Click(form, "loadProjectToolStripMenuItem_Click"), dist));
                form.loadNewImageTexture(Gui.Picture());
                Assert.Equal(Color.Red.ToArgb(), Gui.Pixel(Gui.Shot(form), 50, 50).ToArgb());
            }
        }

        [Fact]
        public void ExportWritesEveryLayerInOneCommonFrame()
        {
            string name = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture(200, 100));
                form.loadNewImageTexture(Gui.Picture(100, 300));
                Func<int> gl_objects = () => Enumerable.Range(1, 100).Count(i => GL.IsTexture(i) || GL.Ext.IsFramebuffer(i));
                int before = gl_objects();
                Gui.AnswerFileDialog(form, () => Gui.Click(form, "exportAsImageSequenceToolStripMenuItem_Click"), name + ".png");
                Assert.Equal(before, gl_objects());

                // a save that fails leaves the screen's framebuffer and viewport bound
                Assert.ThrowsAny<Exception>(() => Gui.Call(form, "exportImageSequence", "/no/such/folder/x", "png"));
                Assert.Equal(0, GL.GetInteger(GetPName.FramebufferBinding));
                Assert.Equal(0, GL.GetInteger(GetPName.AttribStackDepth));
            }
            using (Bitmap first = new Bitmap(name + "_0.png"), second = new Bitmap(name + "_1.png"))
            {
                Assert.Equal(first.Size, second.Size);
                Assert.Equal(new Size(202, 302), first.Size);
                // the 100 x 300 layer: the top band green, the lower left red, its right transparent
                Assert.Equal(Color.Lime.ToArgb(), first.GetPixel(20, 5).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), first.GetPixel(20, 200).ToArgb());
                Assert.Equal(0, first.GetPixel(150, 200).A);
                // the 200 x 100 layer in the same frame: at the bottom
                Assert.Equal(Color.Blue.ToArgb(), second.GetPixel(150, 280).ToArgb());
                Assert.Equal(0, second.GetPixel(150, 100).A);
            }
        }

        [Fact]
        public void ScreenshotButtonSavesTheViewUnderData()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            string working_folder = Environment.CurrentDirectory;
            using (MainForm form = Gui.Start())
            {
                form.loadNewImageTexture(Gui.Picture());
                form.Render();
                Environment.CurrentDirectory = folder;
                try
                {
                    Gui.Click(form, "screenshot_button_Click");
                }
                finally
                {
                    Environment.CurrentDirectory = working_folder;
                }
            }
            string shot = Directory.GetFiles(Path.Combine(folder, "Data"), "SCREENSHOT_*.PNG").Single();
            using (Bitmap b = new Bitmap(shot))
                Assert.Equal(Color.Red.ToArgb(), b.GetPixel(50, b.Height - 50).ToArgb());
        }

        [Fact]
        public void UserGuideLiesWhereHelpLooksForIt()
        {
            string working_folder = Environment.CurrentDirectory;
            using (MainForm form = Gui.Start())
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                try
                {
                    Gui.Click(form, "documentationToolStripMenuItem_Click");
                    Assert.Contains("Load Image", File.ReadAllText(Path.Combine("Data", "doc", "index.html")));
                }
                finally
                {
                    Environment.CurrentDirectory = working_folder;
                }
            }
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            MainForm form = Gui.Start();
            Gui.Click(form, "exitToolStripMenuItem_Click");
            Application.DoEvents();
            Assert.True(form.IsDisposed);
        }
    }
}
