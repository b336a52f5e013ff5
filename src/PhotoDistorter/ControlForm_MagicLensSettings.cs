using System;
using System.Drawing;
using System.Windows.Forms;

namespace PhotoDistorter
{
    class ControlForm_MagicLensSettings : Form
    {
        private TextBox radius_text;
        private TextBox alpha_text;
        private Label radius_label;
        private Label alpha_label;
        private Button close_button;
        private Button set_button;

        MainForm mainform;

        public ControlForm_MagicLensSettings(MainForm _mainform)
        {
            mainform = _mainform;
            InitializeComponent();
            radius_text.Text = "" + mainform.magic_lens_radius;
            alpha_text.Text = "" + mainform.magic_lens_alpha;
        }

        private void InitializeComponent()
        {
            this.set_button = new System.Windows.Forms.Button();
            this.radius_text = new System.Windows.Forms.TextBox();
            this.alpha_text = new System.Windows.Forms.TextBox();
            this.radius_label = new System.Windows.Forms.Label();
            this.alpha_label = new System.Windows.Forms.Label();
            this.close_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // set_button
            // 
            this.set_button.Location = new System.Drawing.Point(170, 31);
            this.set_button.Name = "set_button";
            this.set_button.Size = new System.Drawing.Size(75, 30);
            this.set_button.TabIndex = 0;
            this.set_button.Text = "set";
            this.set_button.UseVisualStyleBackColor = true;
            this.set_button.Click += new System.EventHandler(this.set_button_Click);
            // 
            // radius_text
            // 
            this.radius_text.Location = new System.Drawing.Point(89, 31);
            this.radius_text.Name = "radius_text";
            this.radius_text.Size = new System.Drawing.Size(59, 20);
            this.radius_text.TabIndex = 1;
            // 
            // alpha_text
            // 
            this.alpha_text.Location = new System.Drawing.Point(89, 62);
            this.alpha_text.Name = "alpha_text";
            this.alpha_text.Size = new System.Drawing.Size(59, 20);
            this.alpha_text.TabIndex = 2;
            // 
            // radius_label
            // 
            this.radius_label.AutoSize = true;
            this.radius_label.Location = new System.Drawing.Point(24, 38);
            this.radius_label.Name = "radius_label";
            this.radius_label.Size = new System.Drawing.Size(40, 13);
            this.radius_label.TabIndex = 3;
            this.radius_label.Text = "radius :";
            // 
            // alpha_label
            // 
            this.alpha_label.AutoSize = true;
            this.alpha_label.Location = new System.Drawing.Point(24, 69);
            this.alpha_label.Name = "alpha_label";
            this.alpha_label.Size = new System.Drawing.Size(40, 13);
            this.alpha_label.TabIndex = 4;
            this.alpha_label.Text = "alpha :";
            // 
            // close_button
            // 
            this.close_button.Location = new System.Drawing.Point(170, 83);
            this.close_button.Name = "close_button";
            this.close_button.Size = new System.Drawing.Size(74, 24);
            this.close_button.TabIndex = 5;
            this.close_button.Text = "close";
            this.close_button.UseVisualStyleBackColor = true;
            this.close_button.Click += new System.EventHandler(this.close_button_Click);
            // 
            // ControlForm_MagicLensSettings
            // 
            this.ClientSize = new System.Drawing.Size(268, 119);
            this.Controls.Add(this.close_button);
            this.Controls.Add(this.alpha_label);
            this.Controls.Add(this.radius_label);
            this.Controls.Add(this.alpha_text);
            this.Controls.Add(this.radius_text);
            this.Controls.Add(this.set_button);
            this.Name = "ControlForm_MagicLensSettings";
            this.Text = "magic lens";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Both values go to the main form only if both parse.
        /// </summary>
        private void set_button_Click(object sender, EventArgs e)
        {
            float radius = 0;
            float alpha = 0;
            try
            {
                radius = Convert.ToSingle(radius_text.Text);
                alpha = Convert.ToSingle(alpha_text.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            mainform.magic_lens_radius = radius;
            mainform.magic_lens_alpha = alpha;
            mainform.Render();
        }

        private void close_button_Click(object sender, EventArgs e)
        {
            this.Dispose();
        }
    }
}
