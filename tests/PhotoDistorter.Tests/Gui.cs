using System;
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
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Click(object target, string handler)
        {
            Call(target, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the action, and answers the first message box it opens with the given button;
        /// returns the box's text (null when none opened).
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
                timer.Stop();
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                Button b = box.Controls.OfType<Button>().First(c => c.Text.Replace("&", "") == button);
                b.PerformClick();
            };
            timer.Start();
            action();
            timer.Stop();
            return text;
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
        /// A w x h test picture: left half red, right half blue, a green band across the top rows.
        /// </summary>
        public static string Picture(int w = 200, int h = 100, string name = null)
        {
            string path = Path.Combine(Path.GetTempPath(), (name ?? "pd_" + Guid.NewGuid().ToString("N")) + ".png");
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
