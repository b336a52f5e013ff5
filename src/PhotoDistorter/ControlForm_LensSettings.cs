/*
 * A dialog for editing lens profiles that are kept in an ArrayList shared with the main form. Each
 * profile has three coefficients, edited either by trackbars or by text boxes, and a name.
 * Trackbar moves are written straight into the current Lens, and the main form is asked to update
 * and render. Enter or the apply button parses the text boxes, saves, and moves the trackbars to
 * match. This dialog's list box and the main form's list box are rebuilt from the shared list, and
 * their selected indices are kept in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace PhotoDistorter
{
    class ControlForm_LensSettings : Form
    {
        TextBox lens2_text;
        TextBox lens4_text;

        Button close_button;
        Button save_lens_button;

        Label lens_name_label;

        TrackBar lens2_trackbar;
        Label lens2_label;
        Label lens4_label;
        TrackBar lens4_trackbar;

        ListBox lenses_listBox = null;

        TextBox lens_name_text;

        private float scrollbar_factor = 7;

        MainForm mainform = null;
        /// <summary>
        /// The same ArrayList object the constructor received, so adds and renames here are seen by
        /// the main form; list box item i always names lenses[i].
        /// </summary>
        ArrayList lenses = null;
        /// <summary>
        /// The profile that scrolling, apply and Enter write to; replaced whenever the selection
        /// changes or a lens is added.
        /// </summary>
        Lens current_lens = null;
        Button new_lens_button;
        Button apply_button;
        TextBox lens3_text;

        TrackBar lens3_trackbar;
        Label lens3_label;

        public ControlForm_LensSettings(MainForm _mainform, ref ArrayList _lenses)
        {
            this.mainform = _mainform;
            lenses = _lenses;

            InitializeComponent();

            for (int i = 0; i < lenses.Count; i++)
            {
                this.lenses_listBox.Items.Add(((Lens)lenses[i]).name);
            }
            lenses_listBox.SelectedIndex = this.mainform.lenses_listBox.SelectedIndex;
            current_lens = (Lens)lenses[mainform.lenses_listBox.SelectedIndex];

            lens2_text.Text = "" + current_lens.lens2;
            lens3_text.Text = "" + current_lens.lens3;
            lens4_text.Text = "" + current_lens.lens4;
            lens_name_text.Text = "" + current_lens.name;

            setScrollBars();
        }

        private void InitializeComponent()
        {
            this.save_lens_button = new System.Windows.Forms.Button();
            this.lens2_text = new System.Windows.Forms.TextBox();
            this.lens4_text = new System.Windows.Forms.TextBox();
            this.close_button = new System.Windows.Forms.Button();
            this.lens_name_label = new System.Windows.Forms.Label();
            this.lens2_trackbar = new System.Windows.Forms.TrackBar();
            this.lens2_label = new System.Windows.Forms.Label();
            this.lens4_label = new System.Windows.Forms.Label();
            this.lens4_trackbar = new System.Windows.Forms.TrackBar();
            this.lenses_listBox = new System.Windows.Forms.ListBox();
            this.lens_name_text = new System.Windows.Forms.TextBox();
            this.new_lens_button = new System.Windows.Forms.Button();
            this.apply_button = new System.Windows.Forms.Button();
            this.lens3_text = new System.Windows.Forms.TextBox();
            this.lens3_trackbar = new System.Windows.Forms.TrackBar();
            this.lens3_label = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.lens2_trackbar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lens4_trackbar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lens3_trackbar)).BeginInit();
            this.SuspendLayout();
            // 
            // save_lens_button
            // 
            this.save_lens_button.Location = new System.Drawing.Point(219, 59);
            this.save_lens_button.Name = "save_lens_button";
            this.save_lens_button.Size = new System.Drawing.Size(74, 30);
            this.save_lens_button.TabIndex = 0;
            this.save_lens_button.Text = "save lens";
            this.save_lens_button.UseVisualStyleBackColor = true;
            this.save_lens_button.Click += new System.EventHandler(this.save_lens_button_Click);
            // 
            // lens2_text
            // 
            this.lens2_text.Location = new System.Drawing.Point(385, 116);
            this.lens2_text.Name = "lens2_text";
            this.lens2_text.Size = new System.Drawing.Size(102, 20);
            this.lens2_text.TabIndex = 1;
            this.lens2_text.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lens2_text_KeyDown);
            // 
            // lens4_text
            // 
            this.lens4_text.Location = new System.Drawing.Point(385, 218);
            this.lens4_text.Name = "lens4_text";
            this.lens4_text.Size = new System.Drawing.Size(102, 20);
            this.lens4_text.TabIndex = 2;
            this.lens4_text.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lens4_text_KeyDown);
            // 
            // close_button
            // 
            this.close_button.Location = new System.Drawing.Point(114, 273);
            this.close_button.Name = "close_button";
            this.close_button.Size = new System.Drawing.Size(74, 24);
            this.close_button.TabIndex = 5;
            this.close_button.Text = "close";
            this.close_button.UseVisualStyleBackColor = true;
            this.close_button.Click += new System.EventHandler(this.close_button_Click);
            // 
            // lens_name_label
            // 
            this.lens_name_label.AutoSize = true;
            this.lens_name_label.Location = new System.Drawing.Point(5, 62);
            this.lens_name_label.Name = "lens_name_label";
            this.lens_name_label.Size = new System.Drawing.Size(55, 13);
            this.lens_name_label.TabIndex = 7;
            this.lens_name_label.Text = "lens name";
            // 
            // lens2_trackbar
            // 
            this.lens2_trackbar.LargeChange = 20;
            this.lens2_trackbar.Location = new System.Drawing.Point(59, 116);
            this.lens2_trackbar.Maximum = 2000;
            this.lens2_trackbar.Minimum = -5000;
            this.lens2_trackbar.Name = "lens2_trackbar";
            this.lens2_trackbar.Size = new System.Drawing.Size(320, 45);
            this.lens2_trackbar.TabIndex = 21;
            this.lens2_trackbar.Scroll += new System.EventHandler(this.lens2_trackbar_Scroll);
            // 
            // lens2_label
            // 
            this.lens2_label.AutoSize = true;
            this.lens2_label.Location = new System.Drawing.Point(5, 116);
            this.lens2_label.Name = "lens2_label";
            this.lens2_label.Size = new System.Drawing.Size(41, 13);
            this.lens2_label.TabIndex = 23;
            this.lens2_label.Text = "lens ^2";
            // 
            // lens4_label
            // 
            this.lens4_label.AutoSize = true;
            this.lens4_label.Location = new System.Drawing.Point(5, 218);
            this.lens4_label.Name = "lens4_label";
            this.lens4_label.Size = new System.Drawing.Size(41, 13);
            this.lens4_label.TabIndex = 24;
            this.lens4_label.Text = "lens ^4";
            // 
            // lens4_trackbar
            // 
            this.lens4_trackbar.LargeChange = 20;
            this.lens4_trackbar.Location = new System.Drawing.Point(59, 218);
            this.lens4_trackbar.Maximum = 2000;
            this.lens4_trackbar.Minimum = -5000;
            this.lens4_trackbar.Name = "lens4_trackbar";
            this.lens4_trackbar.Size = new System.Drawing.Size(320, 45);
            this.lens4_trackbar.TabIndex = 22;
            this.lens4_trackbar.Scroll += new System.EventHandler(this.lens4_trackbar_Scroll);
            // 
            // lenses_listBox
            // 
            this.lenses_listBox.FormattingEnabled = true;
            this.lenses_listBox.Location = new System.Drawing.Point(70, 10);
            this.lenses_listBox.Name = "lenses_listBox";
            this.lenses_listBox.Size = new System.Drawing.Size(118, 43);
            this.lenses_listBox.TabIndex = 25;
            this.lenses_listBox.SelectedIndexChanged += new System.EventHandler(this.lenses_listBox_SelectedIndexChanged);
            // 
            // lens_name_text
            // 
            this.lens_name_text.Location = new System.Drawing.Point(70, 59);
            this.lens_name_text.Name = "lens_name_text";
            this.lens_name_text.Size = new System.Drawing.Size(118, 20);
            this.lens_name_text.TabIndex = 6;
            this.lens_name_text.TextChanged += new System.EventHandler(this.lens_name_text_TextChanged);
            // 
            // new_lens_button
            // 
            this.new_lens_button.Location = new System.Drawing.Point(219, 10);
            this.new_lens_button.Name = "new_lens_button";
            this.new_lens_button.Size = new System.Drawing.Size(74, 27);
            this.new_lens_button.TabIndex = 26;
            this.new_lens_button.Text = "new lens";
            this.new_lens_button.UseVisualStyleBackColor = true;
            this.new_lens_button.Click += new System.EventHandler(this.new_lens_button_Click);
            // 
            // apply_button
            // 
            this.apply_button.Location = new System.Drawing.Point(399, 269);
            this.apply_button.Name = "apply_button";
            this.apply_button.Size = new System.Drawing.Size(59, 28);
            this.apply_button.TabIndex = 27;
            this.apply_button.Text = "apply";
            this.apply_button.UseVisualStyleBackColor = true;
            this.apply_button.Click += new System.EventHandler(this.apply_button_Click);
            // 
            // lens3_text
            // 
            this.lens3_text.Location = new System.Drawing.Point(385, 167);
            this.lens3_text.Name = "lens3_text";
            this.lens3_text.Size = new System.Drawing.Size(102, 20);
            this.lens3_text.TabIndex = 29;
            this.lens3_text.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lens3_text_KeyDown);
            // 
            // lens3_trackbar
            // 
            this.lens3_trackbar.LargeChange = 20;
            this.lens3_trackbar.Location = new System.Drawing.Point(59, 167);
            this.lens3_trackbar.Maximum = 2000;
            this.lens3_trackbar.Minimum = -5000;
            this.lens3_trackbar.Name = "lens3_trackbar";
            this.lens3_trackbar.Size = new System.Drawing.Size(320, 45);
            this.lens3_trackbar.TabIndex = 30;
            this.lens3_trackbar.Scroll += new System.EventHandler(this.lens3_trackbar_Scroll);
            // 
            // lens3_label
            // 
            this.lens3_label.AutoSize = true;
            this.lens3_label.Location = new System.Drawing.Point(5, 167);
            this.lens3_label.Name = "lens3_label";
            this.lens3_label.Size = new System.Drawing.Size(38, 13);
            this.lens3_label.TabIndex = 31;
            this.lens3_label.Text = "lens^3";
            // 
            // ControlForm_LensSettings
            // 
            this.ClientSize = new System.Drawing.Size(499, 332);
            this.Controls.Add(this.lens3_label);
            this.Controls.Add(this.lens3_trackbar);
            this.Controls.Add(this.lens3_text);
            this.Controls.Add(this.apply_button);
            this.Controls.Add(this.new_lens_button);
            this.Controls.Add(this.lenses_listBox);
            this.Controls.Add(this.lens_name_label);
            this.Controls.Add(this.lens_name_text);
            this.Controls.Add(this.close_button);
            this.Controls.Add(this.lens4_text);
            this.Controls.Add(this.lens2_trackbar);
            this.Controls.Add(this.lens2_text);
            this.Controls.Add(this.lens2_label);
            this.Controls.Add(this.save_lens_button);
            this.Controls.Add(this.lens4_label);
            this.Controls.Add(this.lens4_trackbar);
            this.Name = "ControlForm_LensSettings";
            this.Load += new System.EventHandler(this.CreateLensForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CreateLensForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.lens2_trackbar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lens4_trackbar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lens3_trackbar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void close_button_Click(object sender, EventArgs e)
        {
            this.Dispose();
        }

        private void lens4_trackbar_Scroll(object sender, EventArgs e)
        {
            lensTrackbarScrollAction();
        }

        private void lens3_trackbar_Scroll(object sender, EventArgs e)
        {
            lensTrackbarScrollAction();
        }

        private void lens2_trackbar_Scroll(object sender, EventArgs e)
        {
            lensTrackbarScrollAction();

        }

        /// <summary>
        /// Reads all three trackbars on any scroll and divides by 1000, so a value of -1500 becomes
        /// -1.5. The text boxes and the lens fields are overwritten from the trackbars, and the
        /// main form then updates and renders without saving.
        /// </summary>
        private void lensTrackbarScrollAction()
        {
            float l2 = 0, l3 = 0, l4 = 0;
            l2 = (float)lens2_trackbar.Value / 1000.0f;
            l3 = (float)lens3_trackbar.Value / 1000.0f;
            l4 = (float)lens4_trackbar.Value / 1000.0f;
            lens2_text.Text = "" + l2;
            lens3_text.Text = "" + l3;
            lens4_text.Text = "" + l4;

            current_lens.lens2 = l2;
            current_lens.lens3 = l3;
            current_lens.lens4 = l4;

            mainform.updateLens();
            mainform.Render();
        }

        private void lens_name_text_TextChanged(object sender, EventArgs e)
        {

        }

        private void CreateLensForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Renames the selected profile and saves, then rebuilds both list boxes so the new name
        /// shows. Each rebuild clears the items, so every form's index is read before its rebuild
        /// and put back afterwards.
        /// </summary>
        private void save_lens_button_Click(object sender, EventArgs e)
        {
            ((Lens)lenses[lenses_listBox.SelectedIndex]).name = lens_name_text.Text;
            this.mainform.saveLenses();
            int index = mainform.lenses_listBox.SelectedIndex;
            mainform.updateLensListBox();
            mainform.lenses_listBox.SelectedIndex = index;

            index = lenses_listBox.SelectedIndex;
            updateLensListBox();
            lenses_listBox.SelectedIndex = index;
        }

        private void lenses_listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list holds the profiles in order, so the selected index finds the profile even
            // when two profiles share a name.
            for (int i = 0; i < lenses.Count; i++)
            {
                if (i == lenses_listBox.SelectedIndex)
                {
                    current_lens = (Lens)lenses[i];
                    // Called before current_lens's values reach the controls, so the main form
                    // sees the new selection first.
                    mainform.applyChange();

                    setScrollBars();
                    lens_name_text.Text = ((Lens)lenses[i]).name;

                    lens2_text.Text = "" + ((Lens)lenses[i]).lens2;
                    lens3_text.Text = "" + ((Lens)lenses[i]).lens3;
                    lens4_text.Text = "" + ((Lens)lenses[i]).lens4;

                    lens_name_text.Enabled = true;

                    // A profile named "no lens" is shown read-only; any other name turns all
                    // editing controls back on.
                    if (lens_name_text.Text == "no lens")
                    {
                        lens_name_text.Enabled = false;
                        lens2_trackbar.Enabled = false;
                        lens2_text.Enabled = false;

                        lens3_trackbar.Enabled = false;
                        lens3_text.Enabled = false;

                        lens4_trackbar.Enabled = false;
                        lens4_text.Enabled = false;
                    }
                    else
                    {
                        lens2_trackbar.Enabled = true;
                        lens2_text.Enabled = true;

                        lens3_trackbar.Enabled = true;
                        lens3_text.Enabled = true;

                        lens4_trackbar.Enabled = true;
                        lens4_text.Enabled = true;
                    }

                    break;
                }
            }
        }


        /// <summary>
        /// Rebuilds the items from the list and keeps the old index if it is still in range. A
        /// previous index of -1 passes the first test, so the selection stays cleared. If the list
        /// shrank past the old index, the first item is selected.
        /// </summary>
        public void updateLensListBox()
        {
            int selectedIndex = lenses_listBox.SelectedIndex;
            lenses_listBox.Items.Clear();
            for (int i = 0; i < lenses.Count; i++)
            {
                lenses_listBox.Items.Add(((Lens)lenses[i]).name);
            }
            if (lenses_listBox.Items.Count > selectedIndex)
            {
                lenses_listBox.SelectedIndex = selectedIndex;
            }
            else if (lenses_listBox.Items.Count > 0)
            {
                lenses_listBox.SelectedIndex = 0; 
            }
        }

        /// <summary>
        /// Appends a zero-coefficient profile named by the count before adding, so with 3 lenses
        /// the new one is "lens_4". It is saved at once, and then both list boxes are rebuilt.
        /// </summary>
        private void new_lens_button_Click(object sender, EventArgs e)
        {
            lenses.Add(new Lens(0, 0, 0, "lens_" + (lenses.Count + 1)));
            mainform.saveLenses();
            current_lens = (Lens)lenses[lenses.Count - 1];
            // Copies this form's old selection to the main form before the lists are rebuilt.
            mainform.lenses_listBox.SelectedIndex = lenses_listBox.SelectedIndex;

            lens2_trackbar.Value = 0;
            lens3_trackbar.Value = 0;
            lens4_trackbar.Value = 0;

            lens2_trackbar.Enabled = true;
            lens2_text.Enabled = true;

            lens3_trackbar.Enabled = true;
            lens3_text.Enabled = true;

            lens4_trackbar.Enabled = true;
            lens4_text.Enabled = true;

            lens_name_text.Enabled = true;
            lens_name_text.Text = "" + lenses[lenses.Count - 1];
            lens2_text.Text = "" + current_lens.lens2;
            lens3_text.Text = "" + current_lens.lens3;
            lens4_text.Text = "" + current_lens.lens4;

            mainform.updateLensListBox();
            updateLensListBox();

            // Selects the new last item in both forms. Setting this form's index raises
            // SelectedIndexChanged, which reloads the controls from the new lens, and current_lens
            // is set once more from that index.
            mainform.lenses_listBox.SelectedIndex = mainform.lenses_listBox.Items.Count - 1 ;
            lenses_listBox.SelectedIndex = mainform.lenses_listBox.SelectedIndex;
            current_lens = (Lens)lenses[mainform.lenses_listBox.SelectedIndex];

            save_lens_button.Enabled = true;
        }

        private void apply_button_Click(object sender, EventArgs e)
        {
            applyValues();
        }

        private void setScrollBars()
        {
            try
            {
                // The reverse of the scroll scaling: 0.25 becomes 250. The int cast then truncates
                // toward zero, so 0.0015 gives 1.
                double l2 = current_lens.lens2 * 1000;
                double l3 = current_lens.lens3 * 1000;
                double l4 = current_lens.lens4 * 1000;

                // A value outside the trackbar range of -5000..2000 (so below -5.0 or above 2.0
                // once scaled) is set at the nearest end of the range.
                lens2_trackbar.Value = Math.Max(lens2_trackbar.Minimum, Math.Min(lens2_trackbar.Maximum, (int)l2));
                lens3_trackbar.Value = Math.Max(lens3_trackbar.Minimum, Math.Min(lens3_trackbar.Maximum, (int)l3));
                lens4_trackbar.Value = Math.Max(lens4_trackbar.Minimum, Math.Min(lens4_trackbar.Maximum, (int)l4));
            }
            catch (Exception) { }
        }

        private void CreateLensForm_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Unchecks the main form's four checkboxes, then parses all three boxes with
        /// Convert.ToSingle in the current culture. If any box fails to parse, all three boxes are
        /// reset to "0", a message is shown and the lens keeps its old values. A value beyond the
        /// trackbar range is stored in full on the lens, while its trackbar is held at the range
        /// end.
        /// </summary>
        private void applyValues()
        {
            mainform.checkbeier.Checked = false;
            mainform.checkaffine.Checked = false;
            mainform.checksimilar.Checked = false;
            mainform.checkrigid.Checked = false;
            float lens2 = 0, lens3 = 0, lens4 = 0;
            try
            {
                lens2 = Convert.ToSingle(lens2_text.Text);
                lens3 = Convert.ToSingle(lens3_text.Text);
                lens4 = Convert.ToSingle(lens4_text.Text);
            }
            catch (Exception)
            {
                lens2 = 0;
                lens3 = 0;
                lens4 = 0;
                lens2_text.Text = "0";
                lens3_text.Text = "0";
                lens4_text.Text = "0";
                MessageBox.Show("invalid value");
                return;
            }
            current_lens.lens2 = lens2;
            current_lens.lens3 = lens3;
            current_lens.lens4 = lens4;
            setScrollBars();
            mainform.updateLens();
            mainform.saveLenses();
        }

        private void lens2_text_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only a plain Enter matches; Shift+Enter does not
            // apply.
            if (e.KeyData.Equals(Keys.Return))
            {
                applyValues();
            }
        }

        private void lens3_text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData.Equals(Keys.Return))
            {
                applyValues();
            }
        }

        private void lens4_text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData.Equals(Keys.Return))
            {
                applyValues();
            }
        }


    }
}
