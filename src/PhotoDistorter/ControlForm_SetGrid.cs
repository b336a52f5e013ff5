/*
 * A small dialog that sets the node counts of the selected layer's mesh. Both boxes start with the
 * current grid_dim. The set button parses them, requires at least 2 per axis and passes valid
 * values to the main form's setGridDimension. Close disposes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using Boolean = System.Boolean;

namespace PhotoDistorter
{
    class ControlForm_SetGrid : Form
    {
        private TextBox x_dimension_text;
        private TextBox y_dimension_text;
        private Label x_dimension_label;
        private Label y_dimension_label;
        private Button close_button;
        private Button set_grid_button;

        MainForm mainform;

        /// <summary>
        /// mainform.selected_image_layer must be set before construction, since both boxes are
        /// filled from its mesh.
        /// </summary>
        public ControlForm_SetGrid(MainForm _mainform)
        {
            mainform = _mainform;
            InitializeComponent();
            x_dimension_text.Text = "" + mainform.selected_image_layer.image_mesh.grid_dim.X;
            y_dimension_text.Text = "" + mainform.selected_image_layer.image_mesh.grid_dim.Y;
        }

        private void InitializeComponent()
        {
            this.set_grid_button = new System.Windows.Forms.Button();
            this.x_dimension_text = new System.Windows.Forms.TextBox();
            this.y_dimension_text = new System.Windows.Forms.TextBox();
            this.x_dimension_label = new System.Windows.Forms.Label();
            this.y_dimension_label = new System.Windows.Forms.Label();
            this.close_button = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // set_grid_button
            // 
            this.set_grid_button.Location = new System.Drawing.Point(170, 31);
            this.set_grid_button.Name = "set_grid_button";
            this.set_grid_button.Size = new System.Drawing.Size(75, 30);
            this.set_grid_button.TabIndex = 0;
            this.set_grid_button.Text = "set grid";
            this.set_grid_button.UseVisualStyleBackColor = true;
            this.set_grid_button.Click += new System.EventHandler(this.set_grid_button_Click);
            // 
            // x_dimension_text
            // 
            this.x_dimension_text.Location = new System.Drawing.Point(89, 31);
            this.x_dimension_text.Name = "x_dimension_text";
            this.x_dimension_text.Size = new System.Drawing.Size(59, 20);
            this.x_dimension_text.TabIndex = 1;
            this.x_dimension_text.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // y_dimension_text
            // 
            this.y_dimension_text.Location = new System.Drawing.Point(89, 62);
            this.y_dimension_text.Name = "y_dimension_text";
            this.y_dimension_text.Size = new System.Drawing.Size(59, 20);
            this.y_dimension_text.TabIndex = 2;
            this.y_dimension_text.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // x_dimension_label
            // 
            this.x_dimension_label.AutoSize = true;
            this.x_dimension_label.Location = new System.Drawing.Point(24, 38);
            this.x_dimension_label.Name = "x_dimension_label";
            this.x_dimension_label.Size = new System.Drawing.Size(68, 13);
            this.x_dimension_label.TabIndex = 3;
            this.x_dimension_label.Text = "x dimension :";
            this.x_dimension_label.Click += new System.EventHandler(this.x_dimension_label_Click);
            // 
            // y_dimension_label
            // 
            this.y_dimension_label.AutoSize = true;
            this.y_dimension_label.Location = new System.Drawing.Point(24, 69);
            this.y_dimension_label.Name = "y_dimension_label";
            this.y_dimension_label.Size = new System.Drawing.Size(68, 13);
            this.y_dimension_label.TabIndex = 4;
            this.y_dimension_label.Text = "y dimension :";
            this.y_dimension_label.Click += new System.EventHandler(this.y_dimension_label_Click);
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
            // SetGridForm
            // 
            this.ClientSize = new System.Drawing.Size(268, 119);
            this.Controls.Add(this.close_button);
            this.Controls.Add(this.y_dimension_label);
            this.Controls.Add(this.x_dimension_label);
            this.Controls.Add(this.y_dimension_text);
            this.Controls.Add(this.x_dimension_text);
            this.Controls.Add(this.set_grid_button);
            this.Name = "SetGridForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void set_grid_button_Click(object sender, EventArgs e)
        {
            int x_dim = 0;
            int y_dim = 0;

            Boolean can_set_grid = true;
            try
            {
                // Convert.ToInt32 throws on text that is not a whole number in int range. A
                // failure leaves that value, and any value after it, at 0.
                x_dim = Convert.ToInt32(x_dimension_text.Text);
                y_dim = Convert.ToInt32(y_dimension_text.Text);
            }
            catch (Exception ex)
            {
                can_set_grid = false;
                MessageBox.Show(ex.Message);
            }
            // The minimum is 2 because the mesh divides by dimension minus one for its step and
            // cell sizes. After a parse error, the zero values bring up this message as well.
            if (x_dim < 2 || y_dim < 2)
            {
                can_set_grid = false;
                MessageBox.Show("dimension has to be at least 2");
            }
            if (can_set_grid)
            {
                mainform.setGridDimension(x_dim, y_dim);
            }
        }

        /// <summary>
        /// These handlers are wired in InitializeComponent and do nothing.
        /// </summary>
        private void x_dimension_label_Click(object sender, EventArgs e)
        {

        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {

        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void y_dimension_label_Click(object sender, EventArgs e)
        {

        }

        private void close_button_Click(object sender, EventArgs e)
        {
            // Disposing a shown form also closes it.
            this.Dispose();
        }
    }
}
