using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PhotoDistorter;

namespace PhotoDistorter.Tests
{
    /// <summary>
    /// Drives a real MainForm under Xvfb: its private handlers and fields by reflection, modal
    /// message boxes answered by a timer, and pixels read back from the GL view.
    /// </summary>
    static class Gui
    {
        public static MainForm Start(params string[] args)
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "lenses.XML"));
            MainForm form = args.Length > 0 ? new MainForm(args) : new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
                type = type.BaseType;
            return (T)type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Click(object target, string handler)
        {
            Call(target, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action, and answers each message box it opens with the given button; returns
        /// the first box's text (null when none opened).
        /// </summary>
        public static string AnswerMessageBox(Action action, string button = "OK")
        {
            string text = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                text = text ?? (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                Button b = box.Controls.OfType<Button>().First(c => c.Text.Replace("&", "") == button);
                b.PerformClick();
            };
            timer.Start();
            action();
            timer.Stop();
            return text;
        }

        /// <summary>
        /// Runs the action, and answers the first common dialog (file or colour) it opens.
        /// </summary>
        public static void AnswerDialog(Action action, Action<CommonDialog> answer)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
                if (box == null)
                    return;
                timer.Stop();
                answer((CommonDialog)box.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
            };
            timer.Start();
            action();
            timer.Stop();
        }

        /// <summary>
        /// Types the file name(s) into the form's open or save dialog and presses its button. The
        /// dialog starts in an empty folder: Mono's file dialog can deadlock closing while it makes
        /// thumbnails of the pictures it shows.
        /// </summary>
        public static void AnswerFileDialog(MainForm form, Action action, string file_name)
        {
            string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            Get<FileDialog>(form, "openFile").InitialDirectory = empty;
            Get<FileDialog>(form, "saveFile").InitialDirectory = empty;
            AnswerDialog(action, d =>
            {
                Get<ComboBox>(d, "fileNameComboBox").Text = file_name;
                Get<Button>(d, "openSaveButton").PerformClick();
            });
        }

        public static MouseEventArgs Mouse(MainForm form, MouseButtons button, float x, float y)
        {
            return new MouseEventArgs(button, 1, (int)x, (int)y, 0);
        }

        public static MouseEventArgs WithDelta(this MouseEventArgs e, int delta)
        {
            return new MouseEventArgs(e.Button, 0, e.X, e.Y, delta);
        }

        /// <summary>
        /// A mouse drag on the GL view in GL coordinates (origin bottom left): move there, press,
        /// move to the end, release.
        /// </summary>
        public static void Drag(MainForm form, float x0, float y0, float x1, float y1, MouseButtons button = MouseButtons.Left)
        {
            int h = Get<OpenTK.GLControl>(form, "gl_control").Height;
            Call(form, "glControl1_MouseMove", null, Mouse(form, MouseButtons.None, x0, h - y0));
            Call(form, "glControl1_MouseDown", null, Mouse(form, button, x0, h - y0));
            Call(form, "glControl1_MouseMove", null, Mouse(form, button, x1, h - y1));
            Call(form, "glControl1_MouseUp", null, Mouse(form, button, x1, h - y1));
        }

        /// <summary>
        /// Renders the view and reads it back.
        /// </summary>
        public static Bitmap Shot(MainForm form)
        {
            form.Render();
            return Get<OpenTK.GLControl>(form, "gl_control").GrabScreenshot();
        }

        /// <summary>
        /// The pixel at GL coordinates (origin bottom left) of a screenshot.
        /// </summary>
        public static Color Pixel(Bitmap shot, float x, float y)
        {
            return shot.GetPixel((int)x, shot.Height - 1 - (int)y);
        }

        /// <summary>
        /// Whether a pixel within one of GL coordinates (x, y) has that colour (lines land on
        /// either side of a fractional position).
        /// </summary>
        public static bool Near(Bitmap shot, float x, float y, Color color)
        {
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    if (Pixel(shot, x + dx, y + dy).ToArgb() == color.ToArgb())
                        return true;
            return false;
        }

        public static LinkedList<ImageLayer> Layers(MainForm form)
        {
            return Get<LinkedList<ImageLayer>>(form, "image_layers");
        }

        public static Button[] Thumbnails(MainForm form)
        {
            return Get<LinkedList<Thumbnail_Layer_Button>>(form, "thumbnail_layer_button_list").Select(t => t.button).ToArray();
        }

        /// <summary>
        /// A w x h test picture: left half red, right half blue, a green band across the top rows.
        /// </summary>
        public static string Picture(int w = 200, int h = 100)
        {
            string path = Path.Combine(Path.GetTempPath(), "pd_" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap b = new Bitmap(w, h))
            {
                for (int x = 0; x < w; x++)
                    for (int y = 0; y < h; y++)
                        b.SetPixel(x, y, y < h / 10 ? Color.Lime : x < w / 2 ? Color.Red : Color.Blue);
                b.Save(path);
            }
            return path;
        }
    }
}
