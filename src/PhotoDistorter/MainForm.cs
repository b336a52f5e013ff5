/*
 * Runs the main window of an image-warping editor: image layers are drawn in an OpenTK GL control,
 * and each layer has control points whose destination handles the user drags to warp it. Each
 * frame is drawn in two passes. First the selected layer's texture coordinates go into an
 * offscreen framebuffer, and the pixel under the cursor is read back to find the point on the
 * image being pointed at; then all layers and the handles are drawn to the screen. Mouse handlers
 * turn presses into adding, moving or deleting points or panning. Every edit goes through
 * applyChange, which reprocesses the selected layer with the mode chosen by a group of checkboxes,
 * where checking one unchecks the others. A linked list of layers, a parallel list of thumbnail
 * buttons, and a lens list kept in Data\lenses.XML next to the executable tie the side panels to
 * the layers, and projects are saved and loaded as XML through ProjectData.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;

using OpenTK;
using OpenTK.Graphics.OpenGL;


using System.Collections.Generic;

using System.Linq;

namespace PhotoDistorter
{
    /// <summary>
    /// Owns the layer stack, the GL objects and the interaction state kept in actionstate. Nearly
    /// every handler acts on selected_image_layer, so the code switches the selection first and
    /// only then updates controls whose change handlers act on it.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Values for current_point_typ, naming which handle of a point the last hit test in
        /// glControl1_MouseDown found nearest: the current-position cross (0) or the destination
        /// circle (1).
        /// </summary>
        const int point_typ_current=0;
        const int point_typ_destination=1;

        private System.ComponentModel.IContainer components;
        private OpenTK.GLControl gl_control;
        private System.Windows.Forms.OpenFileDialog openFile;
        private System.Windows.Forms.SaveFileDialog saveFile;
        private System.Windows.Forms.TabControl picture_controls;
        private System.Windows.Forms.TabPage picture_tabPage;
        private System.Windows.Forms.MenuStrip Main_menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadImageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.Panel distort_panel;
        private System.Windows.Forms.Button invert_button;
        private System.Windows.Forms.Label transparency_label;
        public System.Windows.Forms.TrackBar transparency_bar;
        private System.Windows.Forms.Button beier_neely_iteration_button;
        private System.Windows.Forms.Label edges_label;
        private System.Windows.Forms.TrackBar edges_bar;
        public System.Windows.Forms.TextBox debug_box;
        private System.Windows.Forms.CheckBox check_show_grid;
        private System.Windows.Forms.Button screenshot_button;
        private System.Windows.Forms.Button energy_button;
        public System.Windows.Forms.CheckBox checksimilar;
        public System.Windows.Forms.CheckBox checkrigid;
        public System.Windows.Forms.CheckBox checkbeier;
        public System.Windows.Forms.CheckBox checkaffine;
        private System.Windows.Forms.ToolStripMenuItem saveProjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadProjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportAsImageSequenceToolStripMenuItem;
        public System.Windows.Forms.NumericUpDown spline_smooth_numericUpDown;
        private System.Windows.Forms.ToolStripMenuItem extrasToolStripMenuItem;
        private System.Windows.Forms.Label spline_smooth_label;
        private System.Windows.Forms.ToolStripMenuItem setGridToolStripMenuItem;
        public System.Windows.Forms.NumericUpDown beier_neely_numericUpDown;
        private System.Windows.Forms.Label beier_neely_iterations_label;
        private System.Windows.Forms.Panel view_panel;
        private System.Windows.Forms.CheckBox check_magiclens;
        public System.Windows.Forms.ListBox lenses_listBox;
        private System.Windows.Forms.ToolStripMenuItem LensSettingsToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkcustomenergy;
        private System.Windows.Forms.TabControl tools_controls;
        private System.Windows.Forms.TabPage tools_tabPage;
        private System.Windows.Forms.Label lenses_label;
        private System.Windows.Forms.ToolStripMenuItem prealignmentToolStripMenuItem;
        private System.Windows.Forms.TextBox beier_neely_parameter_a_text;
        private System.Windows.Forms.Label beier_neely_parameter_label;
        private System.Windows.Forms.TextBox beier_neely_parameter_b_text;
        private System.Windows.Forms.Label beier_neely_parameter_b_label;
        private System.Windows.Forms.Label beier_neely_parameter_a_label;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem documentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem controlHandleSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem handleColorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fatthinHandlesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.CheckBox check_selected_on_top;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem MagicLensMenuItem;

        /// <summary>
        /// Set by glControl_Load. While it is false, Render only clears the screen and
        /// ProcessCmdKey swallows every key; loadProjectDialog clears it for a while to pause both.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// The layer that all edits, hit tests and settings controls refer to. After postInit it is
        /// never null: with no image loaded it holds a placeholder ImageLayer that is not in
        /// image_layers.
        /// </summary>
        public ImageLayer selected_image_layer;
        /// <summary>
        /// GL handles filled by CreateShaders; shader_program is used for both render passes and is
        /// handed to LayerSaver when exporting.
        /// </summary>
        public int vertex_shader_object;
        public int fragment_shader_object;
        public int shader_program;
        /// <summary>
        /// Mouse positions in GL control pixels with Y flipped, so the origin is the bottom-left
        /// corner. This matches the orthographic projection from SetupViewport and the origin
        /// GL.ReadPixels uses. Example: on a 500-pixel-high control, a press at e.Y = 100 is stored
        /// as Y = 400.
        /// </summary>
        private VecF2D mouse_down_point;
        private VecF2D mouse_move_point;
        private VecF2D mouse_up_point;
        /// <summary>
        /// The texture coordinate under the cursor, as read back by Render's picking pass, or (-1,
        /// -1) when the cursor is off the selected layer; addNewPoint and the magic lens test
        /// against -1.
        /// </summary>
        private VecF2D mouse_on_texture_point;
        /// <summary>
        /// Shared by the GL view and the thumbnail buttons: a press in either sets it and a release
        /// clears it, so moves drag handles, pan or move thumbnails only while a button is held.
        /// </summary>
        public bool mouse_down;
        /// <summary>
        /// Set once a thumbnail has actually been dragged, so thumbButtonMouseUp reorders layers
        /// only after a drag and not after a plain click.
        /// </summary>
        public bool thumbnail_moved;
        public int total_images_loaded;
        /// <summary>
        /// Lens list shown in lenses_listBox; layers hold references to its entries, and saveLenses
        /// keeps entry 0 as the zero lens.
        /// </summary>
        public LensesData lenses_data;
        public float magic_lens_radius;
        public float magic_lens_alpha;
        /// <summary>
        /// Float texture attached as the colour target of coordinate_FBOHandle for the picking
        /// pass. It is reallocated at the GL control's size on every resize, so the pixel read at
        /// the cursor lines up with the viewport.
        /// </summary>
        public uint coordinate_texture;
        public uint coordinate_FBOHandle;

        /// <summary>
        /// Layer stack. loadNewImageTexture adds at the front, Render draws from the last node to
        /// the first so the front node is drawn last, and thumbnail buttons list the layers top to
        /// bottom in this order. Indexes into it match indexes into thumbnail_layer_button_list.
        /// </summary>
        LinkedList<ImageLayer> image_layers=new LinkedList<ImageLayer>();

        /// <summary>
        /// Zoom and camera position shared with the layers' coordinate conversions. A view point v
        /// maps to the scene point v / zoom_factor + camera_position, as MouseWheelAction and
        /// dragAll compute it.
        /// </summary>
        public Viewport_Display_Info viewport_display_info=new Viewport_Display_Info { viewport_size = new VecF2D() };

        /// <summary>
        /// add_new_point = idle (a red/green cursor cross is drawn), move_point = dragging a
        /// destination handle, drag_all = panning. MouseUp restores actionstate_backup.
        /// </summary>
        public int actionstate = ActionState.add_new_point;
        public int actionstate_backup = ActionState.add_new_point;
        /// <summary>
        /// Index, into the selected layer's point lists, of the handle chosen by the last press; it
        /// is -1 until the first press. movePoint and removePoint use it without checking it again,
        /// so it must stay valid while a drag or delete runs.
        /// </summary>
        public int current_point_index = -1;
        /// <summary>
        /// point_typ_current or point_typ_destination for that handle, or -1 before any hit test
        /// has found a point.
        /// </summary>
        public int current_point_typ = -1;

        /// <summary>
        /// The button's location at press time; thumbButtonMouseMove offsets the dragged button's X
        /// from it.
        /// </summary>
        public System.Drawing.Point thumbnail_location_backup=new System.Drawing.Point();

        /// <summary>
        /// Passed to processRaster whenever a layer is reset to its undistorted raster; the
        /// pre-alignment menu item toggles it and reapplies the selected layer.
        /// </summary>
        public bool pre_alignment_on =true;

        /// <summary>
        /// One entry per layer, pairing each thumbnail button with its layer.
        /// refreshThumbnailButtons rebuilds it in image_layers order, and loadProject clears both
        /// lists in lockstep on that basis.
        /// </summary>
        LinkedList<Thumbnail_Layer_Button> thumbnail_layer_button_list = new LinkedList<Thumbnail_Layer_Button>();

        /// <summary>
        /// Beier Neely parameters a and b, 1 by default. They change only through
        /// updateBeierNeelyParametersFromTextFieldValues or when a layer's settings are loaded, so
        /// the fields' designer texts 100 and 7 take effect only once that method runs.
        /// </summary>
        public float beier_neely_parameter_a = 1;
        public float beier_neely_parameter_b = 1;

        /// <summary>
        /// Colour and widths of the handle overlay: Render applies handle_thickness to circles and
        /// crosses and line_thickness to the line joining a point's two handles.
        /// </summary>
        public System.Drawing.Color handle_color=Color.Green;
        public float handle_thickness=2;
        public float line_thickness=2;





        /// <summary>
        /// InitializeComponent must come before postInit: the designer code reads the GL control's
        /// handle, which creates the GL context that postInit calls into.
        /// </summary>
        public MainForm()
        {
            this.InitializeComponent();
            this.postInit();
        }

        /// <summary>
        /// After the normal setup, opens the project file given as the first argument; the array
        /// must hold at least one element.
        /// </summary>
        public MainForm(String[] args)
        {
            this.InitializeComponent();
            this.postInit();

            this.loadProject(args[0]);
        }

        /// <summary>
        /// Rebuilds the list box from lenses_data and keeps the previous selection when that index
        /// still exists. Example: with index 3 selected and the list shrunk to 2 entries, entry 0
        /// is selected. With no previous selection (-1) the count check passes, -1 is written back
        /// and nothing is selected.
        /// </summary>
        public void updateLensListBox()
        {
            //backup selected index
            int selected_lens_index_backup = lenses_listBox.SelectedIndex;

            //refresh
            this.lenses_listBox.Items.Clear();

            for (int i = 0; i < lenses_data.lenses.Count; i++)
            {
                this.lenses_listBox.Items.Add(((Lens)lenses_data.lenses[i]).name);
            }

            //resotore item
            if (lenses_listBox.Items.Count > selected_lens_index_backup)
            {
                this.lenses_listBox.SelectedIndex=selected_lens_index_backup;
            }
            else
            {
                if(lenses_listBox.Items.Count>0)
                    this.lenses_listBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs once after the controls exist. It compiles the shaders, loads the lenses, turns on
        /// depth testing, creates the picking texture and framebuffer, hooks the wheel handler, and
        /// sets a placeholder layer and a neutral view. A missing shader file or a failed compile
        /// throws from here.
        /// </summary>
        private void postInit()
        {
            
            ///////////////////////////////////////////
            /// OpenGL-Stuff
            this.gl_control.AllowDrop = true;
            

            this.loadShaders();
            ///////////////////////////////////////////
            this.lenses_data = new LensesData();
            loadLenses();
            // A lens file can deserialize to an empty list; one default Lens keeps the
            // SelectedIndex = 0 below valid and keeps saveLenses' access to entry 0 in range.
            if (lenses_data.lenses.Count==0)
            {
                lenses_data.lenses.Add(new Lens());
            }
            updateLensListBox();
            lenses_listBox.SelectedIndex = 0;

            // With a depth clear of 1.0 and the Lequal test, geometry drawn later at the same
            // depth still passes, so draw order decides which layer shows where depths tie.
            GL.Enable(EnableCap.DepthTest);
            GL.ClearDepth(1.0f);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Disable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.Back, PolygonMode.Fill);

            // Allocated at the control's current size; adjustPositionsAndScales reallocates it on
            // every resize so picking keeps one texel per viewport pixel.
            GL.GenTextures(1, out this.coordinate_texture);
            GL.BindTexture(TextureTarget.Texture2D, this.coordinate_texture);
            GL.TexImage2D(TextureTarget.Texture2D, 0,
                OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgb32f, this.gl_control.Width, this.gl_control.Height,
                0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte,IntPtr.Zero);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);


            // The framebuffer stays bound after this; Render binds it for the picking pass and
            // binds 0 before drawing to the screen.
            GL.Ext.GenFramebuffers(1, out this.coordinate_FBOHandle);
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, this.coordinate_FBOHandle);
            GL.Ext.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, this.coordinate_texture, 0);


            //addHandler
            this.gl_control.MouseWheel += this.MouseWheelAction;


            // A placeholder, so handlers can dereference selected_image_layer before any image is
            // loaded; it is not part of image_layers.
            this.selected_image_layer = new ImageLayer();

            this.viewport_display_info.viewport_size = new VecF2D(this.gl_control.Width, this.gl_control.Height);
            this.viewport_display_info.zoom_factor = 1;
            this.viewport_display_info.camera_position = new VecF2D(0, 0);
            

            this.adjustPositionsAndScales();

            this.actionstate = ActionState.add_new_point;
            this.actionstate_backup = this.actionstate;
            this.mouse_down_point = new VecF2D();
            this.mouse_move_point = new VecF2D();
            this.mouse_up_point = new VecF2D();
            this.mouse_on_texture_point = new VecF2D();

            // Setting Value from code does not raise the Scroll event, so this moves only the
            // slider and leaves every layer's alpha as it is.
            this.transparency_bar.Value = 100;

            this.magic_lens_radius = 300;
            this.magic_lens_alpha = 0.5f;


        }

        /// <summary>
        /// Accessors for other forms and helpers that need the GL control or the current view
        /// state.
        /// </summary>
        public OpenTK.GLControl getGlControl()
        {
            return this.gl_control;
        }

        public VecF2D getCameraPosition()
        {
            return this.viewport_display_info.camera_position;
        }

        public float getZoomFactor()
        {
            return this.viewport_display_info.zoom_factor;
        }

        /// <summary>
        /// Lays out the GL control and the two side tab controls from the form size: the view keeps
        /// a 5-pixel left margin and leaves 290 pixels on the right for the panels. Example: a form
        /// 1024 by 768 gives a GL control of 729 by 658, the thumbnail tabs at x = 874 and the
        /// tools tabs at x = 737. The picking texture is reallocated to the new control size each
        /// time.
        /// </summary>
        private void adjustPositionsAndScales()
        {

            this.gl_control.Location = new System.Drawing.Point(5, 70);
            this.gl_control.Width = this.Width - 1*5-290;
            this.gl_control.Height = this.Height - 70 - 40;

            // TexImage2D with a null data pointer allocates storage without contents; the old
            // picking image is dropped, and Render redraws it in its first pass every frame.
            GL.BindTexture(TextureTarget.Texture2D,this.coordinate_texture);
            GL.TexImage2D(TextureTarget.Texture2D, 0,
                OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgb32f, this.gl_control.Width, this.gl_control.Height,
                0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
            GL.BindTexture(TextureTarget.Texture2D, 0);

            this.picture_controls.Location = new System.Drawing.Point(this.Width - 150 , 45);
            this.picture_controls.Width = 135;
            this.picture_controls.Height = this.Height - 84;


            this.tools_controls.Location = new System.Drawing.Point(this.Width - 150-137, 45);
            this.tools_controls.Width = 137;
            this.tools_controls.Height = this.Height - 84;

        }

        /// <summary>
        /// Forwards to glControl_Load, so loaded is set by the form's Load as well as by the
        /// control's.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            this.glControl_Load(sender, e);
            
        }

        /// <summary>
        /// Handles view shortcuts before the focused control sees them. Arrow keys shift every
        /// destination point of the selected layer by one texture-space unit and reapply the warp.
        /// A toggles the layer between fully opaque and fully transparent. Until loaded is true,
        /// every key is reported as handled, so none reaches any control.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (this.loaded)
            {
                switch (keyData)
                {
                    case Keys.Up:
                        for (int i = 0; i < this.selected_image_layer.points_destination.Count; i++)
                        {
                            this.selected_image_layer.points_destination.ElementAt(i).Y++;
                        }

                        this.applyChange();
                        this.Render();
                        return true;
                    case Keys.Down:
                        for (int i = 0; i < this.selected_image_layer.points_destination.Count; i++)
                        {
                            this.selected_image_layer.points_destination.ElementAt(i).Y--;
                        }
                        this.applyChange();
                        this.Render();
                        return true;
                    case Keys.Left:
                        for (int i = 0; i < this.selected_image_layer.points_destination.Count; i++)
                        {
                            this.selected_image_layer.points_destination.ElementAt(i).X--;
                        }
                        this.applyChange();
                        this.Render();
                        return true;
                    case Keys.Right:
                        for (int i = 0; i < this.selected_image_layer.points_destination.Count; i++)
                        {
                            this.selected_image_layer.points_destination.ElementAt(i).X++;
                        }
                        this.applyChange();
                        this.Render();
                        return true;
                    case Keys.A:
                        // The threshold 0.5 picks the direction: alpha 0.3 becomes 1 and the
                        // slider goes to its maximum, while alpha 0.5 or more becomes 0 and the
                        // slider goes to its minimum. The slider is set directly because changing
                        // Value from code does not raise its Scroll handler.
                        if (this.selected_image_layer.alpha < 0.5)
                        {
                            this.selected_image_layer.alpha = 1;
                            this.transparency_bar.Value = this.transparency_bar.Maximum;
                        }
                        else
                        {
                            this.selected_image_layer.alpha = 0;
                            this.transparency_bar.Value = this.transparency_bar.Minimum;
                        }
                        this.applyChange();
                        this.Render();
                        return true;
                    default:
                        return base.ProcessCmdKey(ref msg, keyData);
                }
            }
            // Reached only while loaded is false: returning true marks the key as handled without
            // passing it on.
            return true;
            
        }

        


        /// <summary>
        /// Zooms around the cursor, one step per wheel event whatever the size of Delta. Zoom grows
        /// by 1.1 while below 200, so it can reach just under 220, and shrinks by 0.9 while the
        /// product stays positive. The camera then shifts so the scene point under the cursor stays
        /// put. Example: at zoom 1 with camera (0,0) and the cursor at (110,55), wheel up gives
        /// zoom 1.1; the point under the cursor becomes (100,50), so the camera moves by (10,5),
        /// and 110/1.1+10 is 110 again.
        /// </summary>
        private void MouseWheelAction(object sender, MouseEventArgs e)
        {
            float zoom_factor_old = this.viewport_display_info.zoom_factor;

            if (e.Delta > 0)
            {
                if (this.viewport_display_info.zoom_factor < 200)
                {
                    this.viewport_display_info.zoom_factor *= 1.1f;
                }
            }
            if (e.Delta < 0)
            {
                if (this.viewport_display_info.zoom_factor * 0.9f > 0.0f)
                {
                    this.viewport_display_info.zoom_factor *= 0.9f;
                }
            }

            


            // This uses mouse_move_point, the last position recorded by MouseMove and already
            // Y-flipped, rather than the event position.
            VecF2D mousepos_before_zoom = new VecF2D();
            mousepos_before_zoom.X = this.mouse_move_point.X / zoom_factor_old + this.viewport_display_info.camera_position.X;
            mousepos_before_zoom.Y = this.mouse_move_point.Y / zoom_factor_old + this.viewport_display_info.camera_position.Y;

            VecF2D mousepos_after_zoom = new VecF2D();
            mousepos_after_zoom.X = this.mouse_move_point.X / this.viewport_display_info.zoom_factor + this.viewport_display_info.camera_position.X;
            mousepos_after_zoom.Y = this.mouse_move_point.Y / this.viewport_display_info.zoom_factor + this.viewport_display_info.camera_position.Y;

            VecF2D change_in_camera_position = new VecF2D();
            change_in_camera_position.X = (mousepos_after_zoom.X-mousepos_before_zoom.X);
            change_in_camera_position.Y = (mousepos_after_zoom.Y-mousepos_before_zoom.Y);


            this.viewport_display_info.camera_position.X -=change_in_camera_position.X;
            this.viewport_display_info.camera_position.Y -=change_in_camera_position.Y;


            // SetupViewport also refreshes viewport_size before the redraw.
            this.SetupViewport();
            this.Render();
        }


        /// <summary>
        /// Marks GL as ready, so Render and key handling start working. A missing multitexture or
        /// framebuffer-object extension only brings up a warning box; setup continues either way.
        /// </summary>
        private void glControl_Load(object sender, EventArgs e)
        {
            this.loaded = true;


            GL.ClearColor(System.Drawing.Color.Red);
            this.SetupViewport();


            if (!GL.GetString(StringName.Extensions).Contains("GL_ARB_multitexture"))
            {
                MessageBox.Show("Your video card does not support multitexturing. Please update your drivers.",
                        "GL_ARB_multitexture not supported", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            int query_data;
            GL.GetInteger(GetPName.MaxTextureUnits, out query_data);

            if (!GL.GetString(StringName.Extensions).Contains("EXT_framebuffer_object"))
            {
                MessageBox.Show("Your video card does not support Framebuffer Objects. Please update your drivers.",
                        "FBOs not supported", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }


        /// <summary>
        /// Shader files are read from Data\Shaders next to the executable. The loop strips the file
        /// name by cutting at the last directory separator of the executable path.
        /// </summary>
        private void loadShaders()
        {
            string program_path = Application.ExecutablePath;
            for (int i = System.Windows.Forms.Application.ExecutablePath.Length - 1; i > 0; i--)
            {
                if(Application.ExecutablePath.ElementAt(i)==Path.DirectorySeparatorChar){
                    program_path = Application.ExecutablePath.Substring(0,i);
                    break;
                }
            }

            // sr reads the fragment shader and s the vertex shader, and they reach CreateShaders
            // in vertex, fragment order. A missing file throws from the StreamReader constructor
            // before any GL object is created.
            using (StreamReader sr = new StreamReader(program_path+"\\" + "Data\\Shaders\\PhotoDistorter_FragmentShader.glsl"))
            using (StreamReader s = new StreamReader(program_path+"\\" + "Data\\Shaders\\Simple_VS.glsl"))
            {
                this.CreateShaders(s.ReadToEnd(), sr.ReadToEnd(), out this.vertex_shader_object, out this.fragment_shader_object, out this.shader_program);
            }
        }

        /// <summary>
        /// Compiles the vertex and fragment sources into new shader objects and links a program. A
        /// compile status other than 1 throws an ApplicationException carrying the driver's info
        /// log. The out parameters are zeroed first, so they hold defined values however far the
        /// method gets.
        /// </summary>
        private void CreateShaders(string vs, string fs, out int vertexObject, out int fragmentObject, out int program)
        {
            int status_code = -1;
            string info;

            vertexObject = 0;
            fragmentObject = 0;
            program = 0;

            #region Create and compile the vertex shader

            // Create empty vertex and fragment shader objects
            vertexObject = GL.CreateShader(ShaderType.VertexShader);
            fragmentObject = GL.CreateShader(ShaderType.FragmentShader);

            // Attach the shader source code to the shader object
            GL.ShaderSource(vertexObject, vs);

            // Compile the shader
            GL.CompileShader(vertexObject);

            // Check the compile status
            GL.GetShaderInfoLog(vertexObject, out info);
            GL.GetShader(vertexObject, ShaderParameter.CompileStatus, out status_code);
            if (status_code != 1)
                throw new ApplicationException(info);

            #endregion

            #region Compile the fragment shader

            // Attach the shader source code to the shader object
            GL.ShaderSource(fragmentObject, fs);

            // Compile the shader
            GL.CompileShader(fragmentObject);

            GL.GetShaderInfoLog(fragmentObject, out info);
            GL.GetShader(fragmentObject, ShaderParameter.CompileStatus, out status_code);
            if (status_code != 1)
                throw new ApplicationException(info);
            #endregion

            #region Create program, attach shaders, link program
            // Create an empty program object to which we attach our shaders
            program = GL.CreateProgram();

            // we skip the vertex shader in this case!
            GL.AttachShader(program, fragmentObject);
            // finally link the program
            GL.LinkProgram(program);
            #endregion
        }


        /// <summary>
        /// Draws one frame in two passes. First the selected layer's texture coordinates go into
        /// the offscreen framebuffer, and the pixel under the cursor is read back to update
        /// mouse_on_texture_point and the shader's mouse uniforms. Then all layers, the optional
        /// magic lens and the handle overlay are drawn to the screen, and the buffers are swapped.
        /// Because picking happens here, every mouse move calls Render to keep the picked point
        /// current.
        /// </summary>
        public void Render()
        {
            
            // With nothing to draw the screen is only cleared, and mouse_on_texture_point keeps
            // its last value.
            if (!this.loaded || this.image_layers.Count==0)
            {
                OpenTK.Graphics.OpenGL.GL.ClearColor(System.Drawing.Color.Transparent);
                OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);

                this.gl_control.SwapBuffers();

                return;
            }

            //Render 1.stage
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, this.coordinate_FBOHandle);
            OpenTK.Graphics.OpenGL.GL.ClearColor(System.Drawing.Color.Transparent);
            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();

            GL.UseProgram(this.shader_program);
            // Only the selected layer goes into the picking pass, so picking and new points
            // concern that layer alone, even where other layers cover it on screen.
            this.selected_image_layer.renderImageCoordinates(this.shader_program,this.viewport_display_info,(int)spline_smooth_numericUpDown.Value);

            // Space for one BGRA pixel of four 4-byte floats. Blue, green and red are read at
            // byte offsets 0, 4 and 8.
            byte[] data = new byte[4 * 4];


            // mouse_move_point already has its origin at the bottom-left, like ReadPixels, so it
            // is used without conversion.
            GL.ReadPixels<byte>((int)this.mouse_move_point.X, (int)mouse_move_point.Y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.Float, data);

            float blue = 0;
            float texture_y = 0;
            float texture_x = 0;

            blue = System.BitConverter.ToSingle(data, 0);

            // The picking pass draws blue 1 on the layer, so the texture coordinate in red and
            // green is only read then. Otherwise texture_x and texture_y stay 0 and the mouse
            // counts as off-texture below.
            if (blue == 1)
            {
                texture_y = System.BitConverter.ToSingle(data, 4);
                texture_x = System.BitConverter.ToSingle(data, 8);
            }





            // A pick of exactly (0,0) or (1,1) counts as off-texture as well, and gives the -1
            // sentinel.
            if ((texture_x == 0 && texture_y == 0) || (texture_x == 1 && texture_y == 1))
            {

                this.mouse_on_texture_point.X = -1;
                this.mouse_on_texture_point.Y = -1;

                this.debug_box.Text = "mouse_x= " + this.mouse_on_texture_point.X + System.Environment.NewLine + "mouse_y= " + this.mouse_on_texture_point.Y;
            }
            else
            {
                this.mouse_on_texture_point.X = texture_x;
                this.mouse_on_texture_point.Y = texture_y;

                // Uniforms keep their last value in the program, so after the cursor leaves the
                // layer the shader still holds the previous mouse_x and mouse_y.
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "mouse_x"), this.mouse_on_texture_point.X);
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "mouse_y"), this.mouse_on_texture_point.Y);

                this.debug_box.Text = "mouse_x= " + this.mouse_on_texture_point.X + System.Environment.NewLine + "mouse_y= " + this.mouse_on_texture_point.Y;
            }


            //Render 2.stage
            GL.Ext.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            // The default framebuffer is cleared with the colour last set for the picking pass,
            // which is transparent.
            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);

            GL.Uniform1(GL.GetUniformLocation(this.shader_program, "aktiv"), 1);
            GL.Uniform1(GL.GetUniformLocation(this.shader_program, "selected"), 1);

            // Layers are drawn from the last list node to the first, so the front node, the most
            // recently added image, is drawn last. With check_selected_on_top, the selected layer
            // is held back and drawn after all the others.
            if (this.check_selected_on_top.Checked == false)
            {
                for (int i = image_layers.Count - 1; i >= 0; i--)
                {
                    this.image_layers.ElementAt(i).renderImageLayer(this.shader_program, this.viewport_display_info, this.check_show_grid.Checked, (int)this.spline_smooth_numericUpDown.Value);
                }
            }
            else
            {
                for (int i = image_layers.Count - 1; i >=0; i--)
                {
                    if (!this.image_layers.ElementAt(i).Equals(this.selected_image_layer))
                    {
                        this.image_layers.ElementAt(i).renderImageLayer(this.shader_program, this.viewport_display_info, this.check_show_grid.Checked, (int)this.spline_smooth_numericUpDown.Value);
                    }
                }

                this.selected_image_layer.renderImageLayer(this.shader_program, this.viewport_display_info, this.check_show_grid.Checked, (int)this.spline_smooth_numericUpDown.Value);
            }

            // The magic lens redraws the selected layer within magic_lens_radius of the picked
            // point. While a handle is being dragged (move_point) it uses the partial alpha,
            // otherwise it is fully opaque.
            if (this.check_magiclens.Checked && this.mouse_on_texture_point.X!=-1 && this.mouse_on_texture_point.Y!=-1)
            {
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "aktiv"), 1);
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "magic_lens_radius"), this.magic_lens_radius);
                if (actionstate == ActionState.move_point)
                {
                    GL.Uniform1(GL.GetUniformLocation(this.shader_program, "magic_lens_alpha"), this.magic_lens_alpha);
                }
                else
                {
                    GL.Uniform1(GL.GetUniformLocation(this.shader_program, "magic_lens_alpha"), 1.0f);
                }

                this.selected_image_layer.renderImageLayer(this.shader_program, this.viewport_display_info, false, (int)this.spline_smooth_numericUpDown.Value);
                // Setting the radius back to 0 keeps it from applying to the ordinary layer draws
                // of the next frame, which do not set it themselves.
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "magic_lens_radius"), 0.0f);
            }

            // The overlay is given in view pixels, which the orthographic projection from
            // SetupViewport maps one to one onto the control.
            if (image_layers.Count > 0)
            {
                GL.Uniform1(GL.GetUniformLocation(this.shader_program, "aktiv"), -1);

                System.Drawing.Color gl_color = new System.Drawing.Color();

                //Draw mesh points
                for (int i = 0; i < selected_image_layer.points_destination.Count; i++)
                {
                    // Both handles are converted from texture space to view pixels by the layer's
                    // own conversion, so they follow zoom and panning. Each point gets a circle at
                    // its destination, an X of half-size 10 at its current position and a line
                    // joining them; the 10-pixel size matches the hit radius in
                    // glControl1_MouseDown.
                    VecF2D p_cur = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_current.ElementAt(i), viewport_display_info);
                    VecF2D p_dest = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_destination.ElementAt(i), viewport_display_info);

                    gl_color = this.handle_color;
                    

                    GL.LineWidth(this.handle_thickness);

                    this.drawCircle(p_dest, 10, gl_color);


                    
                    GL.Begin(BeginMode.Lines);
                    GL.Color3(gl_color);
                    GL.Vertex2( p_cur.X - 10,p_cur.Y - 10);
                    GL.Color3(gl_color);
                    GL.Vertex2( p_cur.X + 10, p_cur.Y + 10);
                    GL.End();

                    GL.Begin(BeginMode.Lines);
                    GL.Color3(gl_color);
                    GL.Vertex2(p_cur.X - 10, p_cur.Y + 10);
                    GL.Color3(gl_color);
                    GL.Vertex2( p_cur.X + 10 ,p_cur.Y - 10);
                    GL.End();

                    GL.LineWidth(this.line_thickness);
                    GL.Begin(BeginMode.Lines);
                    GL.Color3(gl_color);
                    GL.Vertex2(p_cur.X, p_cur.Y);
                    GL.Color3(gl_color);
                    GL.Vertex2(p_dest.X, p_dest.Y);
                    GL.End();

                    
                }

                if (this.actionstate == ActionState.add_new_point)
                {


                    GL.LineWidth(this.handle_thickness);
                    GL.Begin(BeginMode.Lines);
                    GL.Color3(System.Drawing.Color.Red);
                    GL.Vertex2( this.mouse_move_point.X - 10, this.mouse_move_point.Y - 10);
                    GL.Color3(System.Drawing.Color.Red);
                    GL.Vertex2( this.mouse_move_point.X + 10, this.mouse_move_point.Y + 10);
                    GL.End();

                    GL.Begin(BeginMode.Lines);
                    GL.Color3(System.Drawing.Color.Green);
                    GL.Vertex2( this.mouse_move_point.X - 10, this.mouse_move_point.Y + 10);
                    GL.Color3(System.Drawing.Color.Green);
                    GL.Vertex2( this.mouse_move_point.X + 10, this.mouse_move_point.Y - 10);
                    GL.End();

                    drawCircle(this.mouse_move_point, 10.0f, System.Drawing.Color.Red);
                }
            }

            this.gl_control.SwapBuffers();

        }

        /// <summary>
        /// Evaluates one precomputed affine transformation of the selected layer at one grid
        /// vertex: f(v) = (v - p*) times the 2x2 matrix [Ma Mb; Mc Md] plus q*, with row 0 of the
        /// arrays holding X and row 1 holding Y. Example: v = (3,4), p* = (1,1), Ma = Md = 2, Mb =
        /// Mc = 0 and q* = (10,10) give (14,16). The arrays must already be filled for both
        /// indexes.
        /// </summary>
        public VecF2D affinetrans(int grid_i, int transformation_i)
        {

            double[] Ma = this.selected_image_layer.mls_struct.Ma;
            double[] Mb = this.selected_image_layer.mls_struct.Mb;
            double[] Mc = this.selected_image_layer.mls_struct.Mc;
            double[] Md = this.selected_image_layer.mls_struct.Md;
            double[,] v = this.selected_image_layer.mls_struct.v;
            double[,] p_star = this.selected_image_layer.mls_struct.p_star;
            double[,] q_star = this.selected_image_layer.mls_struct.q_star;

            VecF2D f_v = new VecF2D();
            f_v.X = (float)((v[0, grid_i] - p_star[0, transformation_i]) * Ma[transformation_i] + (v[1, grid_i] - p_star[1, transformation_i]) * Mc[transformation_i] + q_star[0,transformation_i]);
            f_v.Y = (float)((v[0, grid_i] - p_star[0, transformation_i]) * Mb[transformation_i] + (v[1, grid_i] - p_star[1, transformation_i]) * Md[transformation_i] + q_star[1, transformation_i]);


            return f_v;
        }

        /// <summary>
        /// Outlines a circle with anzahl_sektoren = 10 chords, each sent as its own line pair,
        /// stepping the angle by delta_winkel = 2π/10 from 0. Each chord runs from angle x to x
        /// plus one step, so neighbouring chords share end points. It opens its own GL.Begin block,
        /// so it must not be called inside another one.
        /// </summary>
        private void drawCircle(VecF2D _position, float _radius,System.Drawing.Color _color)
        {
            VecF2D p = new VecF2D();

            GL.Begin(BeginMode.Lines);

            
            float anzahl_sektoren = 10;
            float delta_winkel = (float)((2 * Math.PI / anzahl_sektoren));

            float x = 0;
            for(x=0;x<2 * Math.PI;){
                p.X = _position.X + _radius * (float)Math.Cos(x);
                p.Y = _position.Y + _radius * (float)Math.Sin(x);
                GL.Color3(_color);
                GL.Vertex2(p.X, p.Y);

                p.X = _position.X + _radius * (float)Math.Cos(x + delta_winkel);
                p.Y = _position.Y + _radius * (float)Math.Sin(x + delta_winkel);
                GL.Color3(_color);
                GL.Vertex2(p.X, p.Y);

                x = x + delta_winkel;
            }
            
            GL.End();
        }

        /// <summary>
        /// Sets a projection with one unit per pixel and the origin at the bottom-left of the GL
        /// control, and stores the control size in viewport_display_info for the layers'
        /// conversions. glControl1_Resize calls it after each resize and MouseWheelAction after
        /// each zoom.
        /// </summary>
        private void SetupViewport()
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();


            this.viewport_display_info.viewport_size.X = this.gl_control.Width;
            this.viewport_display_info.viewport_size.Y = this.gl_control.Height;

            GL.Ortho(0, (this.gl_control.Width), 0, (this.gl_control.Height), -1, 1);

            GL.Viewport(0, 0, this.gl_control.Width, this.gl_control.Height); // Use all of the glControl painting area
        }

        /// <summary>
        /// The order matters: the layout must change the control size before SetupViewport reads
        /// it, and Invalidate then queues a Paint that calls Render.
        /// </summary>
        private void glControl1_Resize(object sender, EventArgs e)
        {
            this.adjustPositionsAndScales();
            this.SetupViewport();
            this.gl_control.Invalidate();
        }

        private void glControl1_Paint(object sender, PaintEventArgs e)
        {
            this.Render();
        }

        /// <summary>
        /// Form resizes take the same path, since the GL control's size is derived from the form's
        /// size.
        /// </summary>
        private void MainForm_Resize(object sender, System.EventArgs e)
        {
            this.glControl1_Resize(sender, e);
        }

        private void OnUnload(EventArgs e)
        {
        }

        
        


        /// <summary>
        /// Decides what a press does from the handle nearest the cursor. For each point, the loop
        /// measures the distance from both its current cross and its destination circle to
        /// mouse_move_point, the same position the cursor overlay shows. A current handle replaces
        /// the best so far only when strictly nearer, and a destination handle when it is no more
        /// than 5 pixels farther, so destinations win near-ties. Example: a current handle at 3 px
        /// and a destination at 7 px pick the destination, since 7 &lt;= 3 + 5.
        /// </summary>
        private void glControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.image_layers.Count == 0)
            {
                return;
            }

            VecF2D mouse_pos = new VecF2D(e.X,this.gl_control.Height-e.Y);
            this.mouse_down = true;
            this.mouse_down_point.X = mouse_pos.X;
            this.mouse_down_point.Y = mouse_pos.Y;
            
            int min_index = 0;
            float min_dist = -1;

            float dist = -1;



            VecF2D dist_vec;
            for (int i = 0; i < this.selected_image_layer.points_destination.Count; i++)
            {
                dist = -1;
                dist_vec = new VecF2D();
                dist_vec.X = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_current.ElementAt(i), this.viewport_display_info).X - this.mouse_move_point.X;
                dist_vec.Y = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_current.ElementAt(i), this.viewport_display_info).Y - this.mouse_move_point.Y;
                dist = (float)Math.Sqrt(dist_vec.X * dist_vec.X + dist_vec.Y * dist_vec.Y);

                if (min_dist < 0)
                {
                    min_index = i;
                    min_dist = dist;
                    this.current_point_typ = point_typ_current;
                }
                else
                {
                    if (dist < min_dist)
                    {
                        min_index = i;
                        min_dist = dist;
                        this.current_point_typ = point_typ_current;
                    }
                }

                dist = -1;
                dist_vec = new VecF2D();
                dist_vec.X = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_destination.ElementAt(i), this.viewport_display_info).X - this.mouse_move_point.X;
                dist_vec.Y = this.selected_image_layer.textureSpaceToViewPortSpace(this.selected_image_layer.points_destination.ElementAt(i), this.viewport_display_info).Y - this.mouse_move_point.Y;
                dist = (float)Math.Sqrt(dist_vec.X * dist_vec.X + dist_vec.Y * dist_vec.Y);

                if (min_dist < 0)
                {
                    min_index = i;
                    min_dist = dist;
                    this.current_point_typ = point_typ_destination;
                }
                else
                {
                    if (dist <= min_dist + 5)
                    {
                        min_index = i;
                        min_dist = dist;
                        this.current_point_typ = point_typ_destination;
                    }
                }

            }


            this.current_point_index = min_index;
            // Nothing within 10 pixels, or no points at all: a left press on the picked layer adds
            // a point there and enters move_point at once, so the same drag positions the new
            // destination.
            if (min_dist == -1 || min_dist > 10)
            {
                
                if (this.mouse_on_texture_point.X != -1)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        this.addNewPoint();
                        this.actionstate = ActionState.move_point;
                        return;
                    }
                }
                
            }

            // A left press within 10 pixels of a destination starts dragging it, and a right press
            // there deletes the point; current handles are never dragged. Other presses set
            // drag_all and pan the view, for example a left press near a current handle or at
            // exactly 10 pixels.
            if (min_dist < 10 && this.current_point_typ == point_typ_destination && e.Button == MouseButtons.Left)
            {
                this.actionstate = ActionState.move_point;
                return;
            }

            if (min_dist < 10 && this.current_point_typ == point_typ_destination && e.Button == MouseButtons.Right)
            {
                if (this.selected_image_layer.points_current.Count() > 0)
                {
                    this.removePoint();
                    
                    return;
                }
            }
            else
            {
                this.actionstate = ActionState.drag_all;
            }
        }

        /// <summary>
        /// Records the cursor in flipped view coordinates and, while a button is held, pans or
        /// moves the dragged handle. Render runs on every move, held or not, because its picking
        /// pass and the cursor overlay depend on the new position.
        /// </summary>
        private void glControl1_MouseMove(object sender, MouseEventArgs e)
        {
            this.mouse_move_point.X = e.X;
            this.mouse_move_point.Y = gl_control.Height - e.Y;

            if (this.mouse_down == true)
            {
                switch (this.actionstate)
                {
                    case ActionState.drag_all:
                        this.dragAll();
                        break;
                    case ActionState.move_point:
                        this.movePoint();
                        break;
                    default:
                        this.dragAll();
                        break;
                }
            }
            

            this.Render();
        }

        private void glControl1_MouseUp(object sender, MouseEventArgs e)
        {
            this.mouse_down = false;
            this.mouse_up_point.X = e.X;
            this.mouse_up_point.Y = gl_control.Height - e.Y;

            this.actionstate = this.actionstate_backup;

            this.Render();
        }



        private void glControl1_MouseEnter(object sender, EventArgs e)
        {
        }

        private void load_button_Click(object sender, EventArgs e)
        {
            if (this.openFile.ShowDialog() == DialogResult.OK)
            {
                this.loadNewImageTexture(this.openFile.FileName);
            }

        }

        public void thumbButtonMouseEnter(object sender, EventArgs e)
        {
            ((Button)sender).Focus();
        }

        public void thumbButtonMouseLeave(object sender, EventArgs e)
        {
            this.picture_tabPage.Focus();
        }

        /// <summary>
        /// Starts a possible thumbnail drag: it stores the button's location and the press point in
        /// button coordinates and sets the mouse_down flag shared with the GL view.
        /// </summary>
        public void thumbButtonMouseDown(object sender, MouseEventArgs e)
        {
            this.thumbnail_location_backup = new System.Drawing.Point(((Button)sender).Location.X, ((Button)sender).Location.Y);
            this.mouse_down_point = new VecF2D(e.X, e.Y);
            this.mouse_down = true;
        }

        /// <summary>
        /// While the button is held, the thumbnail follows the pointer vertically and sits 20
        /// pixels left of where it started. e.Y is relative to the button, which moves along with
        /// it, so each event adds the pointer's offset from the grab point. Example: grabbed at y
        /// 30 within the button, an event at y 42 moves the button down by 12.
        /// </summary>
        public void thumbButtonMouseMove(object sender, MouseEventArgs e)
        {
            if (this.mouse_down == true)
            {
                this.thumbnail_moved = true;
                ((System.Windows.Forms.Button)sender).Location = new System.Drawing.Point(this.thumbnail_location_backup.X -20, ((System.Windows.Forms.Button)sender).Location.Y + (e.Y - (int)this.mouse_down_point.Y));

                int dist = this.thumbnail_location_backup.Y - ((System.Windows.Forms.Button)sender).Location.Y;
                this.debug_box.Text = "b.Y =" + this.thumbnail_location_backup.Y + System.Environment.NewLine +
                    "n.y=" + ((System.Windows.Forms.Button)sender).Location.Y + System.Environment.NewLine +
                    "dist=" + dist;

                
            }
        }


        /// <summary>
        /// Linear search by reference that returns -1 when the button is not in the list. Because
        /// buttons are built in image_layers order, the result is also the layer's index.
        /// </summary>
        public int getThumbnailButtonIndex(Button _button){
            int index=-1;
            for (int i = 0; i < this.thumbnail_layer_button_list.Count; i++)
            {
                if (this.thumbnail_layer_button_list.ElementAt(i).button.Equals(_button))
                {
                    index = i;
                    break;
                }
            }
            

            return index;
        }


        /// <summary>
        /// On a left release after a drag, moves the layer to where its button was dropped. The
        /// nearest other button by vertical distance is found, and its signed offset new_y minus
        /// its Y is kept: a positive offset means the button was dropped below it, so the layer
        /// goes after that layer, and otherwise before it. Right release asks before deleting the
        /// layer.
        /// </summary>
        public void thumbButtonMouseUp(object sender, MouseEventArgs e)
        {
            this.mouse_down = false;
            
            if (e.Button == MouseButtons.Left)
            {
                if (this.thumbnail_moved == true)
                {
                    this.thumbnail_moved = false;

                    // With a single layer there is nowhere to move it; rebuilding the buttons
                    // snaps the dragged one back into place.
                    if (this.image_layers.Count <= 1)
                    {
                        refreshThumbnailButtons();
                        return;
                    }

                    int selected_index = this.getThumbnailButtonIndex(((System.Windows.Forms.Button)sender));

                    int new_y = ((System.Windows.Forms.Button)sender).Location.Y;

                    int closest_dist_index = -1;
                    int min_dist = int.MaxValue;
                    for (int i = 0; i < this.thumbnail_layer_button_list.Count; i++)
                    {
                        if (selected_index != i)
                        {
                            // Comparing against Math.Abs(min_dist) lets min_dist keep its sign for
                            // the before-or-after decision below.
                            if ( Math.Abs(new_y - this.thumbnail_layer_button_list.ElementAt(i).button.Location.Y) < Math.Abs(min_dist))
                            {
                                min_dist = (new_y - this.thumbnail_layer_button_list.ElementAt(i).button.Location.Y);
                                closest_dist_index = i;
                            }
                        }

                    }


                    // target_spec is the neighbour's index once the dragged layer has been
                    // removed. Example with [A,B,C,D]: A (0) dropped just below C (2) gives
                    // target_spec 1; after A is removed the list is [B,C,D], index 1 is C, and A
                    // goes after it, giving [B,C,A,D]. D (3) dropped just above B (1) gives 1 in
                    // [A,B,C], and D goes before B, giving [A,D,B,C].
                    int target_spec = -1;
                    if (min_dist > 0)
                    {
                        if (closest_dist_index < selected_index)
                        {
                            target_spec = closest_dist_index;
                        }
                        else
                        {
                            target_spec = closest_dist_index - 1;
                        }

                        ImageLayer selected_img_texture = this.image_layers.ElementAt(selected_index);
                        this.image_layers.Remove(this.image_layers.ElementAt(selected_index));
                        this.image_layers.AddAfter(this.image_layers.Find(this.image_layers.ElementAt(target_spec)), selected_img_texture);
                    }
                    else
                    {
                        if (closest_dist_index > selected_index)
                        {
                            target_spec = closest_dist_index - 1;
                        }
                        else
                        {
                            target_spec = closest_dist_index;
                        }

                        ImageLayer selected_img_texture = this.image_layers.ElementAt(selected_index);
                        this.image_layers.Remove(this.image_layers.ElementAt(selected_index));
                        this.image_layers.AddBefore(this.image_layers.Find(this.image_layers.ElementAt(target_spec)), selected_img_texture);
                    }

                    refreshThumbnailButtons();
                    this.Render();
                    
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                DialogResult res = MessageBox.Show("delete layer", "delete dialog", MessageBoxButtons.YesNo);
                switch (res)
                {
                    case DialogResult.Yes:
                        for (int i = 0; i < this.thumbnail_layer_button_list.Count; i++)
                        {
                            if (this.thumbnail_layer_button_list.ElementAt(i).button.Equals(((System.Windows.Forms.Button)sender)))
                            {

                                // Returns right after deleting because deleteImageLayer disposes
                                // this very button and rebuilds the list being searched.
                                this.deleteImageLayer(i);
                                return;
                            }
                        }
                        break;
                    case DialogResult.No:
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes and removes the layer, then selects the first remaining layer, or a placeholder
        /// layer when none are left. All thumbnail buttons are disposed and rebuilt.
        /// </summary>
        public void deleteImageLayer(int _layer_index)
        {
            this.image_layers.ElementAt(_layer_index).Dispose();
            this.image_layers.Remove(this.image_layers.ElementAt(_layer_index));
            total_images_loaded--;

            if (this.image_layers.Count() > 0)
            {
                // The first layer becomes the selection whatever index was deleted.
                this.selected_image_layer = this.image_layers.First();
            }
            else
            {
                this.selected_image_layer = new ImageLayer();
            }


            for (int i = 0; i < this.thumbnail_layer_button_list.Count; i++)
            {
                this.thumbnail_layer_button_list.ElementAt(i).button.Dispose();

            }
            this.thumbnail_layer_button_list.Clear();

            this.refreshThumbnailButtons();
        }

        /// <summary>
        /// Selects the clicked thumbnail's layer. Every button is reset to white and the match is
        /// highlighted, and loadLayerSettings copies the layer's opacity, edges, lens and mode into
        /// the controls, which raises their change handlers for this layer. The lens list is then
        /// matched by name; if that gives a different index, lens_listBox_SelectedIndexChanged runs
        /// and reprocesses the layer.
        /// </summary>
        public void thumbButtonClick(object sender, EventArgs e)
        {

            for (int i = 0; i < thumbnail_layer_button_list.Count; i++)
            {
                this.thumbnail_layer_button_list.ElementAt(i).button.BackColor = System.Drawing.Color.White;
                if (this.thumbnail_layer_button_list.ElementAt(i).button.Equals(((Button)sender)))
                {
                    this.selected_image_layer = this.thumbnail_layer_button_list.ElementAt(i).image_texture;
                    this.loadLayerSettings(i);

                    this.thumbnail_layer_button_list.ElementAt(i).button.BackColor = System.Drawing.Color.GreenYellow;
                    
                }
            }

            //updating lenses selected index
            for (int j = 0; j < this.lenses_data.lenses.Count; j++)
            {
                if (((Lens)(this.lenses_data.lenses[j])).name == this.selected_image_layer.lens.name)
                {
                    this.lenses_listBox.SelectedIndex = j;
                    break;
                }
            }

            this.picture_tabPage.Focus();

            this.Render();
        }

        /// <summary>
        /// Focus follows the pointer between the thumbnail page and the GL view.
        /// </summary>
        private void tabPage2_MouseEnter(object sender, EventArgs e)
        {
            this.picture_tabPage.Focus();
        }

        private void tabPage2_MouseLeave(object sender, EventArgs e)
        {
            this.gl_control.Focus();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void loadImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.loadImageDialog();
        }

        /// <summary>
        /// Loads each chosen file in order. Each becomes the new front layer and the selection, so
        /// the last file ends up in front and selected. Multiselect is switched off afterwards
        /// because openFile is also used by the project dialog.
        /// </summary>
        public void loadImageDialog()
        {

            this.openFile.Multiselect = true;
            this.openFile.Filter = "other (*.*)|*.*";
            this.openFile.DefaultExt = "other (*.*)|*.*";

            if (this.openFile.ShowDialog() == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;

                for (int i = 0; i < this.openFile.FileNames.GetLength(0); i++)
                {
                    this.loadNewImageTexture(this.openFile.FileNames[i]);
                }

                this.Cursor = Cursors.Default;
            }

            this.openFile.Multiselect = false;
        }

        /// <summary>
        /// Adds the image as a new front layer, selects it and resets the UI to MLS rigid
        /// with full opacity and no edge fade. A missing file only shows a message.
        /// </summary>
        public void loadNewImageTexture(String _load_path)
        {
            if (!File.Exists(_load_path))
            {
                MessageBox.Show("File could not be found:" + System.Environment.NewLine + _load_path);
                return;
            }
            

            // AddFirst puts the image at the front of the stack, which Render draws last and the
            // thumbnail list shows first.
            this.image_layers.AddFirst(new ImageLayer(this, _load_path));
            this.selected_image_layer = this.image_layers.First();

            this.refreshThumbnailButtons();

            // Unchecking the other modes and checking checkrigid raise their CheckedChanged
            // handlers whenever the state actually changes, and those handlers act on the new
            // layer. distort_mode is set explicitly for the case where checkrigid was already
            // checked and no event fires.
            this.checkbeier.Checked = false;
            this.checkaffine.Checked = false;
            this.checksimilar.Checked = false;
            this.selected_image_layer.distort_mode = DistortMode.mls_rigid;
            this.checkrigid.Checked = true;

            this.transparency_bar.Value = 100;
            this.edges_bar.Value = 0;

            this.gl_control.Focus();

            
        }

        /// <summary>
        /// Disposes every thumbnail button and builds one 100-by-100 button per layer in list
        /// order, stacked 105 pixels apart from y = 0, so button n sits at y = 105n and the third
        /// at 210. The selected layer's button is green-yellow and the rest are white. Old button
        /// references become invalid, which deleteImageLayer and thumbButtonMouseUp allow for.
        /// </summary>
        public void refreshThumbnailButtons()
        {
            for (int i = 0; i < this.thumbnail_layer_button_list.Count; i++)
            {
                this.thumbnail_layer_button_list.ElementAt(i).button.Dispose();

            }
            this.thumbnail_layer_button_list.Clear();

            for (int i = 0; i < this.image_layers.Count; i++)
            {
                Thumbnail_Layer_Button thumb = new Thumbnail_Layer_Button();

                thumb.image_texture = this.image_layers.ElementAt(i);

                thumb.button = new System.Windows.Forms.Button();
                Image img=this.image_layers.ElementAt(i).getThumbnailImage(80, 80);
                // Rotating by 180 degrees and then flipping horizontally comes to a vertical flip
                // of the thumbnail.
                img.RotateFlip(RotateFlipType.Rotate180FlipX);
                thumb.button.Image = img;
                thumb.button.Location = new System.Drawing.Point(25, this.thumbnail_layer_button_list.Count() * (5 + 100));
                thumb.button.Name = "thumb_button" + this.image_layers.ElementAt(i).image_load_path+i;
                thumb.button.Size = new System.Drawing.Size(100, 100);
                thumb.button.TabIndex = 2;
                thumb.button.UseVisualStyleBackColor = true;
                thumb.button.Click += new System.EventHandler(this.thumbButtonClick);
                
                
                thumb.button.MouseEnter += new EventHandler(this.thumbButtonMouseEnter);
                thumb.button.MouseLeave += new EventHandler(this.thumbButtonMouseLeave);
                thumb.button.MouseDown += new MouseEventHandler(this.thumbButtonMouseDown);
                thumb.button.MouseMove += new MouseEventHandler(this.thumbButtonMouseMove);
                thumb.button.MouseUp += new MouseEventHandler(this.thumbButtonMouseUp);

                thumb.button.BackColor = System.Drawing.SystemColors.Control;
                thumb.button.FlatAppearance.BorderColor = System.Drawing.Color.White;
                
                thumb.button.UseVisualStyleBackColor = false;
                this.thumbnail_layer_button_list.AddLast(thumb);
                this.picture_tabPage.Controls.Add(thumb.button);
                this.thumbnail_layer_button_list.ElementAt(i).button.BackColor = System.Drawing.Color.White;

                if (this.selected_image_layer == this.thumbnail_layer_button_list.ElementAt(i).image_texture)
                {
                    this.thumbnail_layer_button_list.ElementAt(i).button.BackColor = System.Drawing.Color.GreenYellow;
                }

                // Runs inside the loop, once per button, so with no layers the tab is neither
                // selected nor focused.
                this.picture_controls.SelectedTab = this.picture_tabPage;
                this.picture_tabPage.Focus();
            }


        }

        private void side_controls_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Flips the sign of the layer's invert value and redraws; the warp is not reprocessed.
        /// </summary>
        private void invert_button_Click(object sender, EventArgs e)
        {
            this.selected_image_layer.invert *= -1;
            this.gl_control.Focus();
            this.Render();
        }

        /// <summary>
        /// Maps the 0..100 slider to an alpha of 0..1, so 75 gives 0.75; focus then returns to the
        /// GL view.
        /// </summary>
        private void transparency_bar_Scroll(object sender, EventArgs e)
        {
            this.selected_image_layer.alpha = (float)this.transparency_bar.Value / 100;
            this.gl_control.Focus();
            this.Render();

        }



        /// <summary>
        /// Runs one extra Beier Neely pass with the current a and b on top of the layer's present
        /// state, independent of the iterations box.
        /// </summary>
        private void distortButton_Click(object sender, EventArgs e)
        {

            this.selected_image_layer.applyBeierNeelyDistort(1, this.beier_neely_parameter_a, this.beier_neely_parameter_b);
            this.Render();
        }

        /// <summary>
        /// Pans by the cursor's movement since the last event divided by zoom, then makes the
        /// current position the new reference, so each call applies only its own increment.
        /// Example: at zoom 2, a 20-pixel move to the right lowers camera X by 10, so the scene
        /// follows the cursor.
        /// </summary>
        private void dragAll()
        {
            this.viewport_display_info.camera_position -= ((this.mouse_move_point - this.mouse_down_point) / viewport_display_info.zoom_factor);
            this.mouse_down_point.setPoint(this.mouse_move_point);

            this.Render();
        }

        /// <summary>
        /// Puts the dragged destination under the cursor in texture space and reapplies the warp.
        /// current_point_index must name an existing point, which glControl1_MouseDown or
        /// addNewPoint set before move_point was entered.
        /// </summary>
        private void movePoint()
        {
            if (this.selected_image_layer.points_destination.Count > 0)
            {
                VecF2D new_mouse_pos_texture_space = this.selected_image_layer.viewportSpaceToTextureSpace(this.mouse_move_point, this.viewport_display_info);
                this.selected_image_layer.points_destination.ElementAt(this.current_point_index).setXY(new_mouse_pos_texture_space.X, new_mouse_pos_texture_space.Y);
                this.mouse_down_point.setPoint(this.mouse_move_point);
            }


            //apply change
            this.applyChange();
        }

        /// <summary>
        /// Adds a point only while the cursor is on the selected layer (X not -1) and makes it the
        /// dragged point, so the move_point drag that follows moves it. The precomputation is
        /// redone before applyChange because the point set has changed.
        /// </summary>
        private void addNewPoint()
        {
            if (this.mouse_on_texture_point.X >= 0)
            {
                this.selected_image_layer.addPoint(this.mouse_on_texture_point, this.mouse_down_point, this.viewport_display_info);
                this.current_point_index = this.selected_image_layer.points_origin.Count -1;
            }

            this.refreshDistortionPreComputation();
            this.applyChange();
        }

        /// <summary>
        /// Removes the point picked by the last press, then redoes the precomputation and
        /// reapplies, as for adding.
        /// </summary>
        private void removePoint()
        {
            this.selected_image_layer.deletePoint(this.current_point_index);

            this.refreshDistortionPreComputation();

            this.applyChange();
        }


        /// <summary>
        /// Resets the selected layer to its undistorted raster, then reruns precomputation and
        /// application for whichever point-based mode box is checked; custom energy runs
        /// applyEnergyFunktion with 10. Needed whenever the point set or grid changes, before
        /// applyChange.
        /// </summary>
        public void refreshDistortionPreComputation()
        {
            this.selected_image_layer.processRaster(true,this.pre_alignment_on,DistortMode.no_distortion, 0, 0, 0);

            if (this.checkaffine.Checked)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_affine;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_affine);
                this.selected_image_layer.mlsApply(DistortMode.mls_affine);
            }
            if (this.checksimilar.Checked)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_similar;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_similar);
                this.selected_image_layer.mlsApply(DistortMode.mls_similar);
            }
            if (this.checkrigid.Checked)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_rigid;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_rigid);
                this.selected_image_layer.mlsApply(DistortMode.mls_rigid);
            }

            if (this.checkcustomenergy.Checked)
            {
                this.selected_image_layer.applyEnergyFunktion(10);
            }
        }


        private void xxxx()
        {
            
        }

        /// <summary>
        /// Maps the 0..200 slider to edges 0..2, so 50 gives 0.5.
        /// </summary>
        private void edges_bar_Scroll(object sender, EventArgs e)
        {
            this.selected_image_layer.edges = (float)this.edges_bar.Value / 100;
            this.gl_control.Focus();
            this.Render();
        }





        /// <summary>
        /// Reprocesses the selected layer with the checked mode and redraws. The three point-based
        /// modes need at least two current points: with fewer, the layer is shown undistorted and
        /// the method returns before the final Render, so callers that need a redraw call Render
        /// themselves. Beier Neely takes its iterations from the numeric box and a, b from the
        /// fields, and custom energy runs 5 iterations.
        /// </summary>
        public void applyChange()
        {
            if (this.image_layers.Count < 1)
            {
                return;
            }

            if (this.checkbeier.Checked == true)
            {
                this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.beier_neely, (int)beier_neely_numericUpDown.Value
                    , this.beier_neely_parameter_a,
                    this.beier_neely_parameter_b);
            }

            if (this.checkaffine.Checked == true)
            {
                if (this.selected_image_layer.points_current.Count < 2)
                {
                    this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);
                    return;
                }

                this.selected_image_layer.processRaster(false,false, DistortMode.mls_affine, 0, 0, 0);

            }

            if (this.checksimilar.Checked == true)
            {
                if (this.selected_image_layer.points_current.Count < 2)
                {
                    this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);
                    return;
                }
                this.selected_image_layer.processRaster(false, false, DistortMode.mls_similar, 0, 0, 0);
            }
            if (this.checkrigid.Checked == true)
            {
                if (this.selected_image_layer.points_current.Count < 2)
                {
                    this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);
                    return;
                }
                this.selected_image_layer.processRaster(false, false, DistortMode.mls_rigid, 0, 0, 0);
            }

            if (this.checkcustomenergy.Checked == true)
            {
                this.selected_image_layer.processRaster(false, false,DistortMode.energy_minimization, 5, 0, 0);
            }

            // With no mode checked, the layer is marked no_distortion and shown unwarped.
            if(!this.checkbeier.Checked && !this.checkaffine.Checked && !this.checksimilar.Checked && !this.checkrigid.Checked && !this.checkcustomenergy.Checked){
                this.selected_image_layer.distort_mode=DistortMode.no_distortion;
                this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);
            }

            this.Render();
        }






        private void show_grid_checkbox_CheckedChanged(object sender, EventArgs e)
        {
            this.gl_control.Focus();
            this.Render();
        }

        /// <summary>
        /// Saves the GL control's current image as a PNG under the relative folder Data, named from
        /// the current date and time down to the second, so two shots within one second share a
        /// name and the later one replaces the earlier. The path is resolved against the working
        /// directory.
        /// </summary>
        private void screenshot_button_Click(object sender, EventArgs e)
        {
            System.DateTime now_date = DateTime.Now;

            string save_path = "Data/SCREENSHOT_" + now_date.Year + "_" + now_date.Month + "_" + now_date.Day + "_" + now_date.Hour + "_" + now_date.Minute + "_" + now_date.Second + "_" + ".PNG";

            this.gl_control.GrabScreenshot().Save(save_path, System.Drawing.Imaging.ImageFormat.Png);
        }




       

        /// <summary>
        /// Switches the selected layer to the custom energy function without checking
        /// checkcustomenergy. The other four boxes are cleared, each raising its handler if it was
        /// set, and applyEnergyFunktion then runs with 0.
        /// </summary>
        private void energy_button_Click(object sender, EventArgs e)
        {
            beier_neely_numericUpDown.Enabled = false;
            this.beier_neely_parameter_a_text.Enabled = false;
            this.beier_neely_parameter_b_text.Enabled = false;
            
            this.checkbeier.Checked = false;
            this.checkaffine.Checked = false;
            this.checksimilar.Checked = false;
            this.checkrigid.Checked = false;
            this.selected_image_layer.applyEnergyFunktion(0);
        }

        /// <summary>
        /// When checked, it records the mode, enables the parameter controls, reads a and b from
        /// the fields (which already calls applyChange) and clears the other modes, whose handlers
        /// call applyChange again. When unchecked, only the controls are disabled. applyChange then
        /// runs once more, so one click can reprocess the layer several times.
        /// </summary>
        private void checkbeier_CheckedChanged(object sender, EventArgs e)
        {
            if (checkbeier.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.beier_neely;
                beier_neely_numericUpDown.Enabled = true;
                beier_neely_parameter_a_text.Enabled = true;
                beier_neely_parameter_b_text.Enabled = true;
                updateBeierNeelyParametersFromTextFieldValues();


                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;
            }
            else
            {
                this.beier_neely_numericUpDown.Enabled = false;
                this.beier_neely_parameter_a_text.Enabled = false;
                this.beier_neely_parameter_b_text.Enabled = false;
                
            }
            this.applyChange();
        }

        /// <summary>
        /// Checking a point-based mode precomputes and applies it at once, then clears the other
        /// boxes. Unchecking only reapplies, which with no box left shows the layer undistorted.
        /// checksimilar_CheckedChanged and checkrigid_CheckedChanged follow the same pattern.
        /// </summary>
        private void checkaffine_CheckedChanged(object sender, EventArgs e)
        {
            if (checkaffine.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_affine;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_affine);
                this.selected_image_layer.mlsApply(DistortMode.mls_affine);

                this.checkbeier.Checked = false;
                beier_neely_numericUpDown.Enabled = false;
                this.beier_neely_parameter_a_text.Enabled = false;
                this.beier_neely_parameter_b_text.Enabled = false;

                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;

            }
            this.applyChange();
        }

        private void checksimilar_CheckedChanged(object sender, EventArgs e)
        {
            if (checksimilar.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_similar;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_similar);
                this.selected_image_layer.mlsApply(DistortMode.mls_similar);

                this.checkbeier.Checked = false;
                beier_neely_numericUpDown.Enabled = false;
                this.beier_neely_parameter_a_text.Enabled = false;
                this.beier_neely_parameter_b_text.Enabled = false;

                this.checkaffine.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;

            }
            this.applyChange();
        }

        private void checkrigid_CheckedChanged(object sender, EventArgs e)
        {
            if (checkrigid.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_rigid;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_rigid);
                this.selected_image_layer.mlsApply(DistortMode.mls_rigid);

                this.checkbeier.Checked = false;
                beier_neely_numericUpDown.Enabled = false;
                this.beier_neely_parameter_a_text.Enabled = false;
                this.beier_neely_parameter_b_text.Enabled = false;

                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkcustomenergy.Checked = false;

            }
            this.applyChange();
        }



        /// <summary>
        /// Custom energy runs 5 iterations straight away and again through applyChange, which also
        /// uses 5.
        /// </summary>
        private void checkcustomenergy_CheckedChanged(object sender, EventArgs e)
        {
            if (checkcustomenergy.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.energy_minimization;

                this.checkbeier.Checked = false;
                beier_neely_numericUpDown.Enabled = false;
                this.beier_neely_parameter_a_text.Enabled = false;
                this.beier_neely_parameter_b_text.Enabled = false;

                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;

                this.selected_image_layer.processRaster(false, false, DistortMode.energy_minimization, 5, 0, 0);

            }
            this.applyChange();
        }


        /// <summary>
        /// Exports each layer as its own image, with all layers sharing one bounding box over every
        /// layer's mesh grid positions. The box starts at (0,0), so it always contains the origin,
        /// and it is widened by one before truncating toward zero. Example: grid X from -12.7 to
        /// 300.2 gives mini_x_i = (int)(-13.7) = -13 and max_x_i = (int)301.2 = 301. Each file gets
        /// the base path plus _ and the layer's list index.
        /// </summary>
        private void exportImageSequence(string _save_path, string _save_file_format)
        {
            float mini_x = (0);
            float mini_y = (0);
            float max_x = (0);
            float max_y = (0);

            for (int n = 0; n < this.image_layers.Count; n++)
            {
                System.Drawing.Point grid_dim = this.image_layers.ElementAt(n).image_mesh.grid_dim;
                for (int i = 0; i < grid_dim.X; i++)
                {
                    for (int j = 0; j < grid_dim.Y; j++)
                    {
                        float x = this.image_layers.ElementAt(n).image_mesh.grid[i, j].X;
                        float y = (this.image_layers.ElementAt(n).image_mesh.grid[i, j].Y);

                        if (x < mini_x)
                        {
                            mini_x = x;
                        }
                        if (y < mini_y)
                        {
                            mini_y = y;
                        }
                        if (x > max_x)
                        {
                            max_x = x;
                        }
                        if (y > max_y)
                        {
                            max_y = y;
                        }
                    }
                }
            }



            int mini_x_i = (int)(mini_x - 1);
            int mini_y_i = (int)(mini_y - 1);
            int max_x_i = (int)(max_x + 1);
            int max_y_i = (int)(max_y + 1);

            



            for (int n = 0; n < this.image_layers.Count; n++)
            {
                LayerSaver layer_save = new LayerSaver();

                layer_save.saveImageLayer(_save_path + "_" + n, this.gl_control, this.image_layers.ElementAt(n), this.shader_program
                    , mini_x_i, mini_y_i, max_x_i, max_y_i, (int)this.spline_smooth_numericUpDown.Value, _save_file_format);

            }


            // LayerSaver is given the GL control, and the projection and viewport for the
            // on-screen view are set again afterwards.
            SetupViewport();
        }

        /// <summary>
        /// Changing the grid invalidates the precomputation, so the precomputation and application
        /// are both redone before the redraw.
        /// </summary>
        public void setGridDimension(int _x_dim, int _y_dim)
        {
            this.selected_image_layer.setGridDimension(_x_dim, _y_dim);

            this.refreshDistortionPreComputation();
            this.applyChange();

            this.Render();
        }



        private void spline_smooth_checkbox_CheckedChanged(object sender, EventArgs e)
        {
            this.Render();
        }

        private void saveProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.saveProject();
        }

        /// <summary>
        /// Asks for a path and writes the project as XML. There is one ImageLayerData per layer in
        /// list order, index 0 being the front, holding its four point lists copied through clone
        /// or new VecF2D objects, plus the view settings. The lens object is stored whole, which
        /// loadProject uses to match the lens by name or add it. beier_neely_iterations is stored
        /// once for the whole project from the current box.
        /// </summary>
        public void saveProject()
        {
            saveFile.AddExtension = true;
            saveFile.OverwritePrompt = true;
            saveFile.Filter = "DIST  (*.dist) |*.dist| other (*.*)|*.*";
            saveFile.DefaultExt = ".dist";

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;

                string save_path = saveFile.FileName;


                ProjectData project_data = new ProjectData();

                for (int layer_index = 0; layer_index < image_layers.Count; layer_index++)
                {
                    ImageLayerData image_data = new ImageLayerData();

                    image_data.image_load_path = this.image_layers.ElementAt(layer_index).image_load_path;
                    image_data.distort_mode = this.image_layers.ElementAt(layer_index).distort_mode;
                    image_data.edges = this.image_layers.ElementAt(layer_index).edges;
                    image_data.beier_neely_parameter = this.image_layers.ElementAt(layer_index).beier_neely_parameter;
                    image_data.grid_dim = this.image_layers.ElementAt(layer_index).image_mesh.grid_dim;

                    for (int point_index = 0; point_index < this.image_layers.ElementAt(layer_index).points_origin.Count; point_index++)
                    {
                        image_data.points_origin.Add(this.image_layers.ElementAt(layer_index).points_origin.ElementAt(point_index).clone());
                        image_data.points_current.Add(this.image_layers.ElementAt(layer_index).points_current.ElementAt(point_index).clone());
                        image_data.points_destination.Add(this.image_layers.ElementAt(layer_index).points_destination.ElementAt(point_index).clone());

                        // points_in_raster entries are copied field by field into new VecF2D
                        // objects.
                        image_data.points_in_raster.Add(new VecF2D(this.image_layers.ElementAt(layer_index).points_in_raster.ElementAt(point_index).X, this.image_layers.ElementAt(layer_index).points_in_raster.ElementAt(point_index).Y));
                        
                    }
                    image_data.invert = this.image_layers.ElementAt(layer_index).invert;
                    image_data.edges = this.image_layers.ElementAt(layer_index).edges;
                    image_data.alpha = this.image_layers.ElementAt(layer_index).alpha;
                    image_data.lens = this.image_layers.ElementAt(layer_index).lens;

                    project_data.imagelayers_data.Add(image_data);
                }

                project_data.show_grid = this.check_show_grid.Checked;
                
                project_data.spline_smooth_faktor = (int)this.spline_smooth_numericUpDown.Value;
                project_data.zoom_factor = this.viewport_display_info.zoom_factor;
                project_data.camera_position = this.viewport_display_info.camera_position.clone();
                project_data.beier_neely_iterations=(int)this.beier_neely_numericUpDown.Value;

                XmlSerializer projectdata_serializer = new XmlSerializer(typeof(ProjectData));
                TextWriter filestream = new StreamWriter(save_path);
                projectdata_serializer.Serialize(filestream, project_data);
                filestream.Close();

                this.Cursor = Cursors.Default;
            }
        }

        private void loadProjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.loadProjectDialog();
        }

        /// <summary>
        /// Clears loaded so nothing renders or handles keys while the dialog and the load run.
        /// Afterwards, also on cancel or when no layer could be loaded, the previous state is
        /// restored.
        /// </summary>
        public void loadProjectDialog(){
            bool backup_loaded = this.loaded;
            this.loaded = false;

            openFile.AddExtension = true;
            openFile.Filter = ("DIST (*.dist)|*.dist|XML  (*.xml) |*.xml");
            openFile.DefaultExt = ".dist";
            if (this.openFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    this.loadProject(this.openFile.FileName);
                }
                finally
                {
                    this.loaded = backup_loaded;
                }
            }
            else
            {
                this.loaded = backup_loaded;
            }
        }
        
        /// <summary>
        /// Replaces all layers with those in a project file. The old buttons and layers are removed
        /// in pairs from the front, relying on both lists having the same length and order. Layers
        /// are then loaded from the last saved one back to the first, because each load goes to the
        /// front: saved [A,B,C] loads C, then B, then A, and ends as [A,B,C] with A selected. A
        /// layer whose image file is missing shows a message and is skipped.
        /// </summary>
        public void loadProject(String _load_path)
        {

            this.Cursor = Cursors.WaitCursor;

            //clear image_layers
            while (this.thumbnail_layer_button_list.Count() > 0)
            {
                this.thumbnail_layer_button_list.First().button.Dispose();
                this.thumbnail_layer_button_list.First().image_texture.Dispose();
                this.image_layers.RemoveFirst();
                this.thumbnail_layer_button_list.RemoveFirst();
                this.total_images_loaded--;
            }
            this.selected_image_layer = new ImageLayer();

            this.total_images_loaded = 0;

            this.checkbeier.Checked = false;
            this.checkaffine.Checked = false;
            this.checksimilar.Checked = false;
            this.checkrigid.Checked = false;

            //load
            string load_path = _load_path;

            // A read or XML error reaches the caller after the file is closed; by then the old
            // layers are already gone.
            XmlSerializer xs = new XmlSerializer(typeof(ProjectData));
            TextReader file_stream = new StreamReader(load_path);
            ProjectData project_data;
            try
            {
                project_data = (ProjectData)xs.Deserialize(file_stream);
            }
            finally
            {
                file_stream.Close();
            }



            // spline_smooth_numericUpDown accepts 1..10, and a saved value outside that range
            // makes the Value setter throw.
            this.check_show_grid.Checked = project_data.show_grid;
            this.spline_smooth_numericUpDown.Value = project_data.spline_smooth_faktor;
            this.viewport_display_info.zoom_factor = project_data.zoom_factor;
            this.viewport_display_info.camera_position = project_data.camera_position.clone();


            //load images and distort
            for (int layer_index = project_data.imagelayers_data.Count - 1; layer_index >= 0; layer_index--)
            {

                if (File.Exists(((ImageLayerData)project_data.imagelayers_data[layer_index]).image_load_path))
                {

                    ImageLayerData image_data = (ImageLayerData)project_data.imagelayers_data[layer_index];

                    this.loadNewImageTexture(image_data.image_load_path);
                    this.selected_image_layer = this.image_layers.First();
                    // The grid size is restored first, before the points are copied in and before
                    // any processing.
                    this.selected_image_layer.setGridDimension(image_data.grid_dim.X, image_data.grid_dim.Y);

                    for (int point_index = 0; point_index < image_data.points_origin.Count; point_index++)
                    {
                        this.selected_image_layer.points_origin.AddLast(((VecF2D)image_data.points_origin[point_index]).clone());
                        this.selected_image_layer.points_current.AddLast(((VecF2D)image_data.points_current[point_index]).clone());
                        this.selected_image_layer.points_destination.AddLast(((VecF2D)image_data.points_destination[point_index]).clone());
                        this.selected_image_layer.points_in_raster.AddLast(((VecF2D)image_data.points_in_raster[point_index]).clone());
                    }

                    //check if lens already exists
                    bool exists=false;
                    // Lenses are matched by name. A change of SelectedIndex raises
                    // lens_listBox_SelectedIndexChanged, which assigns the lens again and
                    // reprocesses the selected layer.
                    for(int i=0;i<lenses_data.lenses.Count;i++){
                        if (image_data.lens.name == ((Lens)lenses_data.lenses[i]).name)
                        {
                            this.selected_image_layer.lens = ((Lens)lenses_data.lenses[i]);
                            exists = true;
                            this.lenses_listBox.SelectedIndex = i;
                            break;
                        }
                    }

                    //if not exists create new Lens
                    if (!exists)
                    {
                        // An unknown lens is appended to the list and written to lenses.XML at
                        // once, so loading a project can change the lens file.
                        this.addLens(image_data.lens.lens2, image_data.lens.lens3, image_data.lens.lens4, image_data.lens.name);
                        this.saveLenses();
                        this.selected_image_layer.lens = ((Lens)this.lenses_data.lenses[this.lenses_data.lenses.Count - 1]);
                        this.lenses_listBox.SelectedIndex = this.lenses_data.lenses.Count - 1;
                    }



                    this.selected_image_layer.invert = image_data.invert;
                    this.selected_image_layer.edges = image_data.edges;
                    this.selected_image_layer.alpha = image_data.alpha;
                    this.selected_image_layer.beier_neely_parameter = image_data.beier_neely_parameter;

                    // Each layer is first reset to its undistorted raster; the mode blocks below
                    // then set the checkboxes, whose handlers run against this layer, and
                    // reprocess it.
                    this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);

                    




                    if (image_data.distort_mode == DistortMode.no_distortion)
                    {
                        this.selected_image_layer.distort_mode = DistortMode.no_distortion;
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);
                        this.checkbeier.Checked = false;
                        this.checkaffine.Checked = false;
                        this.checksimilar.Checked = false;
                        this.checkrigid.Checked = false;
                        this.checkcustomenergy.Checked = false;
                    }

                    //setting mode
                    if (image_data.distort_mode == DistortMode.beier_neely)
                    {
                        // beier_neely_numericUpDown accepts 1 up to its maximum, which the
                        // designer leaves at the default 100, and values outside that range throw.
                        // The layer's own iteration count is shown first and then replaced by the
                        // project-wide count, which is what processRaster receives.
                        this.beier_neely_numericUpDown.Value=(decimal)image_data.beier_neely_parameter.iterations;
                        this.beier_neely_parameter_a = image_data.beier_neely_parameter.a;
                        this.beier_neely_parameter_a_text.Text = "" + image_data.beier_neely_parameter.a;
                        this.beier_neely_parameter_b = image_data.beier_neely_parameter.b;
                        this.beier_neely_parameter_b_text.Text = "" + image_data.beier_neely_parameter.b;
                        this.checkbeier.Checked = true;
                        this.checkaffine.Checked = false;
                        this.checksimilar.Checked = false;
                        this.checkrigid.Checked = false;
                        this.checkcustomenergy.Checked = false;

                        this.selected_image_layer.distort_mode = DistortMode.beier_neely;
                        this.beier_neely_numericUpDown.Value=(decimal)project_data.beier_neely_iterations;
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on,DistortMode.beier_neely, project_data.beier_neely_iterations
                            , this.beier_neely_parameter_a,
                            this.beier_neely_parameter_b);
                    }

                    if (image_data.distort_mode == DistortMode.mls_affine)
                    {
                        this.checkbeier.Checked = false;
                        this.checkaffine.Checked = true;
                        this.checksimilar.Checked = false;
                        this.checkrigid.Checked = false;
                        this.checkcustomenergy.Checked = false;

                        this.selected_image_layer.distort_mode = DistortMode.mls_affine;
                        this.selected_image_layer.mlsPreCompute(DistortMode.mls_affine);
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.mls_affine, 0, 0, 0);
                    }

                    if (image_data.distort_mode == DistortMode.mls_similar)
                    {
                        this.checkbeier.Checked = false;
                        this.checkaffine.Checked = false;
                        this.checksimilar.Checked = true;
                        this.checkrigid.Checked = false;
                        this.checkcustomenergy.Checked = false;

                        this.selected_image_layer.distort_mode = DistortMode.mls_similar;
                        this.selected_image_layer.mlsPreCompute(DistortMode.mls_similar);
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.mls_similar, 0, 0, 0);
                    }

                    if (image_data.distort_mode == DistortMode.mls_rigid)
                    {
                        this.checkbeier.Checked = false;
                        this.checkaffine.Checked = false;
                        this.checksimilar.Checked = false;
                        this.checkrigid.Checked = true;
                        this.checkcustomenergy.Checked = false;

                        this.selected_image_layer.distort_mode = DistortMode.mls_rigid;
                        this.selected_image_layer.mlsPreCompute(DistortMode.mls_rigid);
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.mls_rigid, 0, 0, 0);
                    }

                    if (image_data.distort_mode == DistortMode.energy_minimization)
                    {
                        this.checkbeier.Checked = false;
                        this.checkaffine.Checked = false;
                        this.checksimilar.Checked = false;
                        this.checkrigid.Checked = false;
                        this.checkcustomenergy.Checked = true;

                        this.selected_image_layer.distort_mode = DistortMode.energy_minimization;
                        // Loaded energy layers run 10 iterations, while the checkbox and
                        // applyChange use 5.
                        this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.energy_minimization, 10, 0, 0);
                    }

                    // Set after each loaded layer so Render draws it; when called through
                    // loadProjectDialog, that method restores its own saved value once loading
                    // ends.
                    this.loaded = true;

                    this.Render();
                }
                else
                {
                    MessageBox.Show("File not found:" + System.Environment.NewLine + ((ImageLayerData)project_data.imagelayers_data[layer_index]).image_load_path);
                }

            }


            this.Cursor = Cursors.Default;
        }

        private void spline_smooth_numericUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.Render();
        }

        private void exportAsImageSequenceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.exportAsImageSequence();
        }

        /// <summary>
        /// Asks for an export path and maps the chosen filter to png, tiff or jpg (FilterIndex
        /// counts from 1), falling back to png. Example: frame.png with filter 1 gives the base
        /// name frame and the format png.
        /// </summary>
        public void exportAsImageSequence()
        {
            saveFile.AddExtension = true;
            saveFile.OverwritePrompt = true;
            saveFile.Filter = "Png  (*.Png) |*.Png| tiff (*.tiff)|*.tiff| jpg (*.jpg)|*.jpg";
            saveFile.DefaultExt = ".png";

            if (saveFile.ShowDialog() == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;


                // Removes the extension with its dot to get the base name for path_n.
                string save_file_name = Path.ChangeExtension(saveFile.FileName, null);
                int selected_filter_index = saveFile.FilterIndex;

                string save_file_format = "";
                if (selected_filter_index == 1)
                {
                    save_file_format = "png";
                }
                else if (selected_filter_index == 2)
                {
                    save_file_format = "tiff";
                }
                else if (selected_filter_index == 3)
                {
                    save_file_format = "jpg";
                }
                else
                {
                    save_file_format = "png";
                }

                this.exportImageSequence(save_file_name, save_file_format);

                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens the grid form without blocking and on top, with a reference to this form.
        /// </summary>
        private void setGridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ControlForm_SetGrid set_grid=new ControlForm_SetGrid(this);
            set_grid.TopMost = true;
            set_grid.Show();
        }

        private void distort_bar_Scroll(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Changing the iteration count reprocesses the selected layer. Setting Value from code
        /// raises this too, as in loadProject and loadLayerSettings.
        /// </summary>
        private void beier_neely_numericUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.applyChange();
            this.Render();
        }

        /// <summary>
        /// Assigns the chosen lens to the selected layer and reprocesses it through
        /// refreshImageLayer, which needs the layer's index; the scan keeps the last Equals match.
        /// Nothing happens with no layers or no selection. If loadLayerSettings then sets
        /// SelectedIndex to the value it already has, no new SelectedIndexChanged is raised.
        /// </summary>
        private void lens_listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.image_layers.Count == 0 || this.lenses_listBox.SelectedIndex < 0)
            {
                return;
            }
            this.selected_image_layer.lens = (Lens)(this.lenses_data.lenses[this.lenses_listBox.SelectedIndex]);

            int selected_layer_index = 0;
            for (int i = 0; i < image_layers.Count; i++)
            {
                if (this.image_layers.ElementAt(i).Equals(this.selected_image_layer))
                {
                    selected_layer_index = i;
                }
            }
            this.refreshImageLayer(selected_layer_index);
        }

        /// <summary>
        /// Writes the whole lens list to Data\lenses.XML next to the executable, replacing the
        /// file. Entry 0's lens2, lens3 and lens4 are set to 0 first, so the first lens is always
        /// stored with zeros; the list must hold at least one entry.
        /// </summary>
        public void saveLenses()
        {
            //set default zero lens to 0
            ((Lens)this.lenses_data.lenses[0]).lens2 = 0;
            ((Lens)this.lenses_data.lenses[0]).lens3 = 0;
            ((Lens)this.lenses_data.lenses[0]).lens4 = 0;


            string program_path = Application.ExecutablePath;
            for (int i = System.Windows.Forms.Application.ExecutablePath.Length - 1; i > 0; i--)
            {
                if (Application.ExecutablePath.ElementAt(i) == Path.DirectorySeparatorChar)
                {
                    program_path = Application.ExecutablePath.Substring(0, i);
                    break;
                }
            }
            string path = program_path + "\\" + "Data\\lenses.XML";

            XmlSerializer xs = new XmlSerializer(typeof(LensesData));
            TextWriter file_stream = new StreamWriter(path);
            xs.Serialize(file_stream, this.lenses_data);
            file_stream.Close();
        }

        /// <summary>
        /// Replaces lenses_data with the contents of Data\lenses.XML when that file exists.
        /// Otherwise it adds a no lens entry with zero values and writes the file, so the next
        /// start finds it.
        /// </summary>
        public void loadLenses()
        {
            string program_path = Application.ExecutablePath;
            for (int i = System.Windows.Forms.Application.ExecutablePath.Length - 1; i > 0; i--)
            {
                if(Application.ExecutablePath.ElementAt(i)==Path.DirectorySeparatorChar){
                    program_path = Application.ExecutablePath.Substring(0,i);
                    break;
                }
            }

            string path = program_path + "\\" + "Data\\lenses.XML";

            if (File.Exists(path))
            {

                XmlSerializer xs = new XmlSerializer(typeof(LensesData));
                TextReader file_stream = new StreamReader(path);
                this.lenses_data = (LensesData)xs.Deserialize(file_stream);
                file_stream.Close();
            }
            else
            {
                this.addLens(0, 0, 0, "no lens");
                this.saveLenses();
            }


        }

        /// <summary>
        /// Appends a lens and rebuilds the list box items, which leaves no item selected; callers
        /// set SelectedIndex afterwards where needed.
        /// </summary>
        public void addLens(float _lens2,float _lens3,float _lens4,string _lensname)
        {
            this.lenses_data.lenses.Add(new Lens(_lens2,_lens3,_lens4,_lensname));

            this.lenses_listBox.Items.Clear();

            for (int i = 0; i < lenses_data.lenses.Count; i++)
            {
                this.lenses_listBox.Items.Add(((Lens)lenses_data.lenses[i]).name);
            }
        }

 





        private void view_panel_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Opens the lens editor without blocking and on top; it receives the lens list by
        /// reference.
        /// </summary>
        private void lensSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ControlForm_LensSettings lens_settings = new ControlForm_LensSettings(this, ref lenses_data.lenses);
            lens_settings.TopMost = true;
            lens_settings.Show();

        }

        /// <summary>
        /// Toggles pre-alignment and reapplies only the selected layer; other layers keep their
        /// raster until they are next reprocessed. The menu text always names the opposite action.
        /// </summary>
        private void prealignmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.pre_alignment_on)
            {
                this.pre_alignment_on = false;
                this.prealignmentToolStripMenuItem.Text = "enable pre-alignment";
                this.applyChange();
            }
            else
            {
                this.pre_alignment_on = true;
                this.prealignmentToolStripMenuItem.Text = "disable pre-alignment";
                this.applyChange();
            }
        }

        private void MainForm_MouseLeave(object sender, EventArgs e)
        {
            this.gl_control.Focus();
        }

        private void checkmagiclens_CheckedChanged(object sender, EventArgs e)
        {
            this.gl_control.Focus();
        }

        private void beier_neely_parameter_a_text_TextChanged(object sender, EventArgs e)
        {
            this.updateBeierNeelyParametersFromTextFieldValues();
        }

        private void beier_neely_parameter_b_text_TextChanged(object sender, EventArgs e)
        {
            this.updateBeierNeelyParametersFromTextFieldValues();
        }

        /// <summary>
        /// Parses both fields with the current culture and falls back to 1 for empty or invalid
        /// text. Resetting a field to 1 raises TextChanged, which runs this method again with valid
        /// text before the outer call continues. Example: a field holding abc becomes 1, and a = 1.
        /// Every call ends in applyChange.
        /// </summary>
        public void updateBeierNeelyParametersFromTextFieldValues()
        {
            float a = 1;
            float b = 1;

            try
            {
                a = Convert.ToSingle(this.beier_neely_parameter_a_text.Text);
            }
            catch (Exception)
            {
                a = 1;
                this.beier_neely_parameter_a_text.Text = "" + 1;
            }

            try
            {
                b = Convert.ToSingle(this.beier_neely_parameter_b_text.Text);
            }
            catch (Exception)
            {
                b = 1;
                this.beier_neely_parameter_b_text.Text = "" + 1;
            }

            this.beier_neely_parameter_a = a;
            this.beier_neely_parameter_b = b;

            this.applyChange();

        }


        /// <summary>
        /// Rewarps every layer, for example after the lens coefficients were edited. The layer that
        /// was selected before goes last, so its own settings are back in the controls and it is
        /// rewarped with them. refreshImageLayer changes the selection as it goes.
        /// </summary>
        public void updateLens()
        {
            int selected_layer_index = 0;
            for (int i = 0; i < image_layers.Count; i++)
            {
                if (this.image_layers.ElementAt(i).Equals(this.selected_image_layer))
                {
                    selected_layer_index = i;
                }
            }
            // Every other layer is refreshed first, and each refresh makes that layer the
            // selection.
            for (int i = 0; i < this.image_layers.Count(); i++)
            {
                if (i != selected_layer_index)
                    this.refreshImageLayer(i);
            }
            this.refreshImageLayer(selected_layer_index);
        }

        /// <summary>
        /// Makes the layer at the index the selection and loads its settings into the controls,
        /// raising their handlers for it. It then resets the layer to the undistorted raster,
        /// reruns precomputation and application for a checked point-based mode, and finishes with
        /// applyChange, which also covers Beier Neely and custom energy.
        /// </summary>
        public void refreshImageLayer(int _layer_index)
        {
            this.loadLayerSettings(_layer_index);

            this.selected_image_layer.processRaster(true, this.pre_alignment_on, DistortMode.no_distortion, 0, 0, 0);

            if (this.checkaffine.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_affine;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_affine);
                this.selected_image_layer.mlsApply(DistortMode.mls_affine);

            }

            if (this.checksimilar.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_similar;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_similar);
                this.selected_image_layer.mlsApply(DistortMode.mls_similar);

            }

            if (this.checkrigid.Checked == true)
            {
                this.selected_image_layer.distort_mode = DistortMode.mls_rigid;
                this.selected_image_layer.mlsPreCompute(DistortMode.mls_rigid);
                this.selected_image_layer.mlsApply(DistortMode.mls_rigid);
            }

            this.applyChange();
        }


        /// <summary>
        /// Copies the layer's stored settings into the controls. selected_image_layer is assigned
        /// first because the lens, numeric box and checkbox changes below raise handlers that act
        /// on the selected layer. The sliders need alpha within 0..1 and edges within 0..2, or
        /// setting Value throws.
        /// </summary>
        public void loadLayerSettings(int _layer_index)
        {
            this.selected_image_layer = this.image_layers.ElementAt(_layer_index);
            this.transparency_bar.Value = (int)(this.selected_image_layer.alpha * 100);
            this.edges_bar.Value = (int)(this.selected_image_layer.edges * 100);


            for (int i = 0; i < this.lenses_data.lenses.Count; i++)
            {
                if (this.selected_image_layer.lens.Equals(this.lenses_data.lenses[i]))
                {
                    this.lenses_listBox.SelectedIndex = i;
                    break;
                }
            }

            // At most one of these blocks matches the stored mode; a mode outside them leaves the
            // checkboxes as they were.
            if (this.selected_image_layer.distort_mode == DistortMode.no_distortion)
            {
                this.checkbeier.Checked = false;
                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;
            }

            if (this.selected_image_layer.distort_mode == DistortMode.beier_neely)
            {
                // When the value changes, setting it raises
                // beier_neely_numericUpDown_ValueChanged, which reapplies the layer before a and b
                // are copied below.
                this.beier_neely_numericUpDown.Value = this.selected_image_layer.beier_neely_parameter.iterations;
                this.beier_neely_parameter_a = this.selected_image_layer.beier_neely_parameter.a;
                this.beier_neely_parameter_a_text.Text = "" + this.selected_image_layer.beier_neely_parameter.a;
                this.beier_neely_parameter_b = this.selected_image_layer.beier_neely_parameter.b;
                this.beier_neely_parameter_b_text.Text = "" + this.selected_image_layer.beier_neely_parameter.b;
                this.checkbeier.Checked = true;
                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;
            }

            if (this.selected_image_layer.distort_mode == DistortMode.mls_affine)
            {
                this.checkbeier.Checked = false;
                this.checkaffine.Checked = true;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;
            }

            if (this.selected_image_layer.distort_mode == DistortMode.mls_similar)
            {
                this.checkbeier.Checked = false;
                this.checkaffine.Checked = false;
                this.checksimilar.Checked = true;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = false;
            }

            if (this.selected_image_layer.distort_mode == DistortMode.mls_rigid)
            {
               
                this.checkbeier.Checked = false;
                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = true;
                this.checkcustomenergy.Checked = false;
            }

            if (this.selected_image_layer.distort_mode == DistortMode.energy_minimization)
            {
                this.checkbeier.Checked = false;
                this.checkaffine.Checked = false;
                this.checksimilar.Checked = false;
                this.checkrigid.Checked = false;
                this.checkcustomenergy.Checked = true;
            }
        }

        /// <summary>
        /// Opens Data\doc\index.html, resolved against the working directory, with its associated
        /// program; any failure to start it is ignored.
        /// </summary>
        private void documentationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string target = Path.Combine("Data", "doc", "index.html");

            try
            {
                System.Diagnostics.Process.Start(target);
            }
            catch (Exception)
            {
            }
        }



        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void controlHandleSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any result other than Cancel takes the chosen colour and redraws.
        /// </summary>
        private void handleColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ColorDialog MyDialog = new ColorDialog();

            if (MyDialog.ShowDialog() != DialogResult.Cancel)
            {
                this.handle_color = MyDialog.Color;
                this.Render();
            }

            
        }

        /// <summary>
        /// Switches the handle and line widths together between 2 and 4 pixels; the change shows at
        /// the next Render.
        /// </summary>
        private void fatthinHandlesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.handle_thickness == 2)
            {
                this.handle_thickness = 4;
                this.line_thickness = 4;
                return;
            }
            this.handle_thickness = 2;
            this.line_thickness = 2;
        }

        private void check_selected_on_top_CheckedChanged(object sender, EventArgs e)
        {
            this.Render();
        }

        private void MagicLensMenuItem_Click(object sender, EventArgs e)
        {
            ControlForm_MagicLensSettings magic_lens_settings = new ControlForm_MagicLensSettings(this);
            magic_lens_settings.TopMost = true;
            magic_lens_settings.Show();
        }

        /// <summary>
        /// Loads each dropped file as a new front layer in the order given. The drop arrives only
        /// when gl_control_DragEnter offered Copy for a file list.
        /// </summary>
        private void gl_control_DragDrop(object sender, DragEventArgs e)
        {
            String[] filenames = (String[])e.Data.GetData(DataFormats.FileDrop, false);

            for (int i = 0; i < filenames.GetLength(0); i++)
            {
                this.loadNewImageTexture(filenames[i]);
            }
        }

        private void gl_control_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout and wires the events. Some defaults are set before their
        /// handlers are attached and so trigger nothing: checkrigid starts checked without running
        /// checkrigid_CheckedChanged, and the a and b fields show 100 and 7 while
        /// beier_neely_parameter_a and b stay 1. The ranges set here limit what loadLayerSettings
        /// and loadProject may assign: opacity 0..100, edges 0..200, spline smoothing 1..10 and
        /// Beier Neely iterations from 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.gl_control = new OpenTK.GLControl();
            this.openFile = new System.Windows.Forms.OpenFileDialog();
            this.saveFile = new System.Windows.Forms.SaveFileDialog();
            this.picture_controls = new System.Windows.Forms.TabControl();
            this.picture_tabPage = new System.Windows.Forms.TabPage();
            this.Main_menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveProjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exportAsImageSequenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.extrasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.LensSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.prealignmentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.controlHandleSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.handleColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fatthinHandlesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.MagicLensMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.distort_panel = new System.Windows.Forms.Panel();
            this.beier_neely_parameter_b_label = new System.Windows.Forms.Label();
            this.beier_neely_parameter_a_label = new System.Windows.Forms.Label();
            this.beier_neely_parameter_b_text = new System.Windows.Forms.TextBox();
            this.beier_neely_parameter_a_text = new System.Windows.Forms.TextBox();
            this.beier_neely_parameter_label = new System.Windows.Forms.Label();
            this.checkcustomenergy = new System.Windows.Forms.CheckBox();
            this.beier_neely_iterations_label = new System.Windows.Forms.Label();
            this.beier_neely_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.energy_button = new System.Windows.Forms.Button();
            this.checkrigid = new System.Windows.Forms.CheckBox();
            this.checkaffine = new System.Windows.Forms.CheckBox();
            this.checksimilar = new System.Windows.Forms.CheckBox();
            this.checkbeier = new System.Windows.Forms.CheckBox();
            this.beier_neely_iteration_button = new System.Windows.Forms.Button();
            this.check_show_grid = new System.Windows.Forms.CheckBox();
            this.edges_label = new System.Windows.Forms.Label();
            this.edges_bar = new System.Windows.Forms.TrackBar();
            this.invert_button = new System.Windows.Forms.Button();
            this.transparency_label = new System.Windows.Forms.Label();
            this.transparency_bar = new System.Windows.Forms.TrackBar();
            this.debug_box = new System.Windows.Forms.TextBox();
            this.screenshot_button = new System.Windows.Forms.Button();
            this.spline_smooth_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.spline_smooth_label = new System.Windows.Forms.Label();
            this.view_panel = new System.Windows.Forms.Panel();
            this.lenses_label = new System.Windows.Forms.Label();
            this.lenses_listBox = new System.Windows.Forms.ListBox();
            this.check_magiclens = new System.Windows.Forms.CheckBox();
            this.tools_controls = new System.Windows.Forms.TabControl();
            this.tools_tabPage = new System.Windows.Forms.TabPage();
            this.check_selected_on_top = new System.Windows.Forms.CheckBox();
            this.picture_controls.SuspendLayout();
            this.Main_menuStrip.SuspendLayout();
            this.distort_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beier_neely_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.edges_bar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparency_bar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spline_smooth_numericUpDown)).BeginInit();
            this.view_panel.SuspendLayout();
            this.tools_controls.SuspendLayout();
            this.tools_tabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // gl_control
            // 
            this.gl_control.BackColor = System.Drawing.Color.Black;
            this.gl_control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.gl_control.Location = new System.Drawing.Point(5, 70);
            this.gl_control.Name = "gl_control";
            this.gl_control.Size = new System.Drawing.Size(714, 511);
            this.gl_control.TabIndex = 0;
            this.gl_control.VSync = false;
            // Reading the handle creates the control's window and so its GL context, which the
            // resize handlers and postInit call GL with.
            System.IntPtr gl_handle = this.gl_control.Handle;
            this.gl_control.Load += new System.EventHandler(this.glControl_Load);
            this.gl_control.Paint += new System.Windows.Forms.PaintEventHandler(this.glControl1_Paint);
            this.gl_control.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseMove);
            this.gl_control.DragDrop += new System.Windows.Forms.DragEventHandler(this.gl_control_DragDrop);
            this.gl_control.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseDown);
            this.gl_control.Resize += new System.EventHandler(this.glControl1_Resize);
            this.gl_control.MouseUp += new System.Windows.Forms.MouseEventHandler(this.glControl1_MouseUp);
            this.gl_control.DragEnter += new System.Windows.Forms.DragEventHandler(this.gl_control_DragEnter);
            this.gl_control.MouseEnter += new System.EventHandler(this.glControl1_MouseEnter);
            // 
            // picture_controls
            // 
            this.picture_controls.Controls.Add(this.picture_tabPage);
            this.picture_controls.Location = new System.Drawing.Point(871, 42);
            this.picture_controls.Name = "picture_controls";
            this.picture_controls.SelectedIndex = 0;
            this.picture_controls.Size = new System.Drawing.Size(135, 541);
            this.picture_controls.TabIndex = 6;
            this.picture_controls.MouseMove += new System.Windows.Forms.MouseEventHandler(this.side_controls_MouseMove);
            // 
            // picture_tabPage
            // 
            this.picture_tabPage.AutoScroll = true;
            this.picture_tabPage.Location = new System.Drawing.Point(4, 22);
            this.picture_tabPage.Name = "picture_tabPage";
            this.picture_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.picture_tabPage.Size = new System.Drawing.Size(127, 515);
            this.picture_tabPage.TabIndex = 1;
            this.picture_tabPage.Text = "pictures";
            this.picture_tabPage.UseVisualStyleBackColor = true;
            this.picture_tabPage.MouseLeave += new System.EventHandler(this.tabPage2_MouseLeave);
            this.picture_tabPage.MouseEnter += new System.EventHandler(this.tabPage2_MouseEnter);
            // 
            // Main_menuStrip
            // 
            this.Main_menuStrip.BackColor = System.Drawing.SystemColors.Control;
            this.Main_menuStrip.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Main_menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.extrasToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.Main_menuStrip.Location = new System.Drawing.Point(0, 0);
            this.Main_menuStrip.Name = "Main_menuStrip";
            this.Main_menuStrip.Size = new System.Drawing.Size(1008, 24);
            this.Main_menuStrip.TabIndex = 7;
            this.Main_menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadImageToolStripMenuItem,
            this.loadProjectToolStripMenuItem,
            this.saveProjectToolStripMenuItem,
            this.toolStripSeparator2,
            this.exportAsImageSequenceToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Margin = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 19);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // loadImageToolStripMenuItem
            // 
            this.loadImageToolStripMenuItem.Name = "loadImageToolStripMenuItem";
            this.loadImageToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.loadImageToolStripMenuItem.Text = "Load Image...";
            this.loadImageToolStripMenuItem.Click += new System.EventHandler(this.loadImageToolStripMenuItem_Click);
            // 
            // loadProjectToolStripMenuItem
            // 
            this.loadProjectToolStripMenuItem.Name = "loadProjectToolStripMenuItem";
            this.loadProjectToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.loadProjectToolStripMenuItem.Text = "Load project...";
            this.loadProjectToolStripMenuItem.Click += new System.EventHandler(this.loadProjectToolStripMenuItem_Click);
            // 
            // saveProjectToolStripMenuItem
            // 
            this.saveProjectToolStripMenuItem.Name = "saveProjectToolStripMenuItem";
            this.saveProjectToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.saveProjectToolStripMenuItem.Text = "Save project...";
            this.saveProjectToolStripMenuItem.Click += new System.EventHandler(this.saveProjectToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(219, 6);
            // 
            // exportAsImageSequenceToolStripMenuItem
            // 
            this.exportAsImageSequenceToolStripMenuItem.Name = "exportAsImageSequenceToolStripMenuItem";
            this.exportAsImageSequenceToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.exportAsImageSequenceToolStripMenuItem.Text = "Export as image sequence... ";
            this.exportAsImageSequenceToolStripMenuItem.Click += new System.EventHandler(this.exportAsImageSequenceToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(219, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // extrasToolStripMenuItem
            // 
            this.extrasToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setGridToolStripMenuItem,
            this.toolStripSeparator3,
            this.LensSettingsToolStripMenuItem,
            this.toolStripSeparator4,
            this.prealignmentToolStripMenuItem,
            this.toolStripSeparator5,
            this.controlHandleSettingsToolStripMenuItem,
            this.toolStripSeparator6,
            this.MagicLensMenuItem});
            this.extrasToolStripMenuItem.Name = "extrasToolStripMenuItem";
            this.extrasToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.extrasToolStripMenuItem.Text = "Extras";
            // 
            // setGridToolStripMenuItem
            // 
            this.setGridToolStripMenuItem.Name = "setGridToolStripMenuItem";
            this.setGridToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.setGridToolStripMenuItem.Text = "Set grid...";
            this.setGridToolStripMenuItem.Click += new System.EventHandler(this.setGridToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(194, 6);
            // 
            // LensSettingsToolStripMenuItem
            // 
            this.LensSettingsToolStripMenuItem.Name = "LensSettingsToolStripMenuItem";
            this.LensSettingsToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.LensSettingsToolStripMenuItem.Text = "Lens settings...";
            this.LensSettingsToolStripMenuItem.Click += new System.EventHandler(this.lensSettingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(194, 6);
            // 
            // prealignmentToolStripMenuItem
            // 
            this.prealignmentToolStripMenuItem.Name = "prealignmentToolStripMenuItem";
            this.prealignmentToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.prealignmentToolStripMenuItem.Text = "Disable pre-alignment ";
            this.prealignmentToolStripMenuItem.Click += new System.EventHandler(this.prealignmentToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(194, 6);
            // 
            // controlHandleSettingsToolStripMenuItem
            // 
            this.controlHandleSettingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.handleColorToolStripMenuItem,
            this.fatthinHandlesToolStripMenuItem});
            this.controlHandleSettingsToolStripMenuItem.Name = "controlHandleSettingsToolStripMenuItem";
            this.controlHandleSettingsToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.controlHandleSettingsToolStripMenuItem.Text = "Control handle settings";
            this.controlHandleSettingsToolStripMenuItem.Click += new System.EventHandler(this.controlHandleSettingsToolStripMenuItem_Click);
            // 
            // handleColorToolStripMenuItem
            // 
            this.handleColorToolStripMenuItem.Name = "handleColorToolStripMenuItem";
            this.handleColorToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.handleColorToolStripMenuItem.Text = "Handle colour...";
            this.handleColorToolStripMenuItem.Click += new System.EventHandler(this.handleColorToolStripMenuItem_Click);
            // 
            // fatthinHandlesToolStripMenuItem
            // 
            this.fatthinHandlesToolStripMenuItem.Name = "fatthinHandlesToolStripMenuItem";
            this.fatthinHandlesToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.fatthinHandlesToolStripMenuItem.Text = "Fat/thin handles";
            this.fatthinHandlesToolStripMenuItem.Click += new System.EventHandler(this.fatthinHandlesToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(194, 6);
            // 
            // MagicLensMenuItem
            // 
            this.MagicLensMenuItem.Name = "MagicLensMenuItem";
            this.MagicLensMenuItem.Size = new System.Drawing.Size(197, 22);
            this.MagicLensMenuItem.Text = "Magic lens settings...";
            this.MagicLensMenuItem.Click += new System.EventHandler(this.MagicLensMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // documentationToolStripMenuItem
            // 
            this.documentationToolStripMenuItem.Name = "documentationToolStripMenuItem";
            this.documentationToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
            this.documentationToolStripMenuItem.Text = "User Guide";
            this.documentationToolStripMenuItem.Click += new System.EventHandler(this.documentationToolStripMenuItem_Click);
            // 
            // distort_panel
            // 
            this.distort_panel.AutoScroll = true;
            this.distort_panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.distort_panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.distort_panel.Controls.Add(this.beier_neely_parameter_b_label);
            this.distort_panel.Controls.Add(this.beier_neely_parameter_a_label);
            this.distort_panel.Controls.Add(this.beier_neely_parameter_b_text);
            this.distort_panel.Controls.Add(this.beier_neely_parameter_a_text);
            this.distort_panel.Controls.Add(this.beier_neely_parameter_label);
            this.distort_panel.Controls.Add(this.checkcustomenergy);
            this.distort_panel.Controls.Add(this.beier_neely_iterations_label);
            this.distort_panel.Controls.Add(this.beier_neely_numericUpDown);
            this.distort_panel.Controls.Add(this.energy_button);
            this.distort_panel.Controls.Add(this.checkrigid);
            this.distort_panel.Controls.Add(this.checkaffine);
            this.distort_panel.Controls.Add(this.checksimilar);
            this.distort_panel.Controls.Add(this.checkbeier);
            this.distort_panel.Controls.Add(this.beier_neely_iteration_button);
            this.distort_panel.Location = new System.Drawing.Point(-1, 6);
            this.distort_panel.Name = "distort_panel";
            this.distort_panel.Size = new System.Drawing.Size(129, 268);
            this.distort_panel.TabIndex = 8;
            // 
            // beier_neely_parameter_b_label
            // 
            this.beier_neely_parameter_b_label.AutoSize = true;
            this.beier_neely_parameter_b_label.Location = new System.Drawing.Point(70, 73);
            this.beier_neely_parameter_b_label.Name = "beier_neely_parameter_b_label";
            this.beier_neely_parameter_b_label.Size = new System.Drawing.Size(13, 13);
            this.beier_neely_parameter_b_label.TabIndex = 35;
            this.beier_neely_parameter_b_label.Text = "b";
            // 
            // beier_neely_parameter_a_label
            // 
            this.beier_neely_parameter_a_label.AutoSize = true;
            this.beier_neely_parameter_a_label.Location = new System.Drawing.Point(5, 73);
            this.beier_neely_parameter_a_label.Name = "beier_neely_parameter_a_label";
            this.beier_neely_parameter_a_label.Size = new System.Drawing.Size(13, 13);
            this.beier_neely_parameter_a_label.TabIndex = 34;
            this.beier_neely_parameter_a_label.Text = "a";
            // 
            // beier_neely_parameter_b_text
            // 
            this.beier_neely_parameter_b_text.Enabled = false;
            this.beier_neely_parameter_b_text.Location = new System.Drawing.Point(86, 70);
            this.beier_neely_parameter_b_text.Name = "beier_neely_parameter_b_text";
            this.beier_neely_parameter_b_text.Size = new System.Drawing.Size(24, 20);
            this.beier_neely_parameter_b_text.TabIndex = 33;
            this.beier_neely_parameter_b_text.Text = "7";
            this.beier_neely_parameter_b_text.TextChanged += new System.EventHandler(this.beier_neely_parameter_b_text_TextChanged);
            // 
            // beier_neely_parameter_a_text
            // 
            this.beier_neely_parameter_a_text.Enabled = false;
            this.beier_neely_parameter_a_text.Location = new System.Drawing.Point(21, 70);
            this.beier_neely_parameter_a_text.Name = "beier_neely_parameter_a_text";
            this.beier_neely_parameter_a_text.Size = new System.Drawing.Size(39, 20);
            this.beier_neely_parameter_a_text.TabIndex = 32;
            this.beier_neely_parameter_a_text.Text = "100";
            this.beier_neely_parameter_a_text.TextChanged += new System.EventHandler(this.beier_neely_parameter_a_text_TextChanged);
            // 
            // beier_neely_parameter_label
            // 
            this.beier_neely_parameter_label.AutoSize = true;
            this.beier_neely_parameter_label.Location = new System.Drawing.Point(22, 52);
            this.beier_neely_parameter_label.Name = "beier_neely_parameter_label";
            this.beier_neely_parameter_label.Size = new System.Drawing.Size(84, 13);
            this.beier_neely_parameter_label.TabIndex = 31;
            this.beier_neely_parameter_label.Text = "w=(1/(a+dist))^b";
            // 
            // checkcustomenergy
            // 
            this.checkcustomenergy.AutoSize = true;
            this.checkcustomenergy.Location = new System.Drawing.Point(3, 200);
            this.checkcustomenergy.Name = "checkcustomenergy";
            this.checkcustomenergy.Size = new System.Drawing.Size(95, 17);
            this.checkcustomenergy.TabIndex = 30;
            this.checkcustomenergy.Text = "custom energy";
            this.checkcustomenergy.UseVisualStyleBackColor = true;
            this.checkcustomenergy.CheckedChanged += new System.EventHandler(this.checkcustomenergy_CheckedChanged);
            // 
            // beier_neely_iterations_label
            // 
            this.beier_neely_iterations_label.AutoSize = true;
            this.beier_neely_iterations_label.Location = new System.Drawing.Point(70, 28);
            this.beier_neely_iterations_label.Name = "beier_neely_iterations_label";
            this.beier_neely_iterations_label.Size = new System.Drawing.Size(49, 13);
            this.beier_neely_iterations_label.TabIndex = 29;
            this.beier_neely_iterations_label.Text = "iterations";
            // 
            // beier_neely_numericUpDown
            // 
            this.beier_neely_numericUpDown.Enabled = false;
            this.beier_neely_numericUpDown.Location = new System.Drawing.Point(31, 26);
            this.beier_neely_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.beier_neely_numericUpDown.Name = "beier_neely_numericUpDown";
            this.beier_neely_numericUpDown.Size = new System.Drawing.Size(33, 20);
            this.beier_neely_numericUpDown.TabIndex = 28;
            this.beier_neely_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.beier_neely_numericUpDown.ValueChanged += new System.EventHandler(this.beier_neely_numericUpDown_ValueChanged);
            // 
            // energy_button
            // 
            this.energy_button.Location = new System.Drawing.Point(3, 223);
            this.energy_button.Name = "energy_button";
            this.energy_button.Size = new System.Drawing.Size(116, 36);
            this.energy_button.TabIndex = 11;
            this.energy_button.Text = "Custom Energy Distort";
            this.energy_button.UseVisualStyleBackColor = true;
            this.energy_button.Click += new System.EventHandler(this.energy_button_Click);
            // 
            // checkrigid
            // 
            this.checkrigid.AutoSize = true;
            this.checkrigid.Checked = true;
            this.checkrigid.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkrigid.Location = new System.Drawing.Point(3, 173);
            this.checkrigid.Name = "checkrigid";
            this.checkrigid.Size = new System.Drawing.Size(103, 17);
            this.checkrigid.TabIndex = 13;
            this.checkrigid.Text = "MLS rigid Distort";
            this.checkrigid.UseVisualStyleBackColor = true;
            this.checkrigid.CheckedChanged += new System.EventHandler(this.checkrigid_CheckedChanged);
            // 
            // checkaffine
            // 
            this.checkaffine.AutoSize = true;
            this.checkaffine.Location = new System.Drawing.Point(3, 127);
            this.checkaffine.Name = "checkaffine";
            this.checkaffine.Size = new System.Drawing.Size(110, 17);
            this.checkaffine.TabIndex = 15;
            this.checkaffine.Text = "MLS affine Distort";
            this.checkaffine.UseVisualStyleBackColor = true;
            this.checkaffine.CheckedChanged += new System.EventHandler(this.checkaffine_CheckedChanged);
            // 
            // checksimilar
            // 
            this.checksimilar.AutoSize = true;
            this.checksimilar.Location = new System.Drawing.Point(3, 150);
            this.checksimilar.Name = "checksimilar";
            this.checksimilar.Size = new System.Drawing.Size(112, 17);
            this.checksimilar.TabIndex = 12;
            this.checksimilar.Text = "MLS similar Distort";
            this.checksimilar.UseVisualStyleBackColor = true;
            this.checksimilar.CheckedChanged += new System.EventHandler(this.checksimilar_CheckedChanged);
            // 
            // checkbeier
            // 
            this.checkbeier.AutoSize = true;
            this.checkbeier.Location = new System.Drawing.Point(3, 3);
            this.checkbeier.Name = "checkbeier";
            this.checkbeier.Size = new System.Drawing.Size(113, 17);
            this.checkbeier.TabIndex = 14;
            this.checkbeier.Text = "Beier Neely Distort";
            this.checkbeier.UseVisualStyleBackColor = true;
            this.checkbeier.CheckedChanged += new System.EventHandler(this.checkbeier_CheckedChanged);
            // 
            // beier_neely_iteration_button
            // 
            this.beier_neely_iteration_button.Location = new System.Drawing.Point(3, 92);
            this.beier_neely_iteration_button.Name = "beier_neely_iteration_button";
            this.beier_neely_iteration_button.Size = new System.Drawing.Size(83, 29);
            this.beier_neely_iteration_button.TabIndex = 0;
            this.beier_neely_iteration_button.Text = "extra iteration";
            this.beier_neely_iteration_button.UseVisualStyleBackColor = true;
            this.beier_neely_iteration_button.Click += new System.EventHandler(this.distortButton_Click);
            // 
            // check_show_grid
            // 
            this.check_show_grid.AutoSize = true;
            this.check_show_grid.Location = new System.Drawing.Point(166, 41);
            this.check_show_grid.Name = "check_show_grid";
            this.check_show_grid.Size = new System.Drawing.Size(71, 17);
            this.check_show_grid.TabIndex = 26;
            this.check_show_grid.Text = "show grid";
            this.check_show_grid.UseVisualStyleBackColor = true;
            this.check_show_grid.CheckedChanged += new System.EventHandler(this.show_grid_checkbox_CheckedChanged);
            // 
            // edges_label
            // 
            this.edges_label.AutoSize = true;
            this.edges_label.Location = new System.Drawing.Point(12, 107);
            this.edges_label.Name = "edges_label";
            this.edges_label.Size = new System.Drawing.Size(36, 13);
            this.edges_label.TabIndex = 20;
            this.edges_label.Text = "edges";
            // 
            // edges_bar
            // 
            this.edges_bar.Location = new System.Drawing.Point(3, 123);
            this.edges_bar.Maximum = 200;
            this.edges_bar.Name = "edges_bar";
            this.edges_bar.Size = new System.Drawing.Size(119, 45);
            this.edges_bar.TabIndex = 19;
            this.edges_bar.Scroll += new System.EventHandler(this.edges_bar_Scroll);
            // 
            // invert_button
            // 
            this.invert_button.Location = new System.Drawing.Point(3, 69);
            this.invert_button.Name = "invert_button";
            this.invert_button.Size = new System.Drawing.Size(119, 25);
            this.invert_button.TabIndex = 11;
            this.invert_button.Text = "invert image";
            this.invert_button.UseVisualStyleBackColor = true;
            this.invert_button.Click += new System.EventHandler(this.invert_button_Click);
            // 
            // transparency_label
            // 
            this.transparency_label.AutoSize = true;
            this.transparency_label.Location = new System.Drawing.Point(12, 2);
            this.transparency_label.Name = "transparency_label";
            this.transparency_label.Size = new System.Drawing.Size(41, 13);
            this.transparency_label.TabIndex = 13;
            this.transparency_label.Text = "opacity";
            // 
            // transparency_bar
            // 
            this.transparency_bar.Location = new System.Drawing.Point(3, 18);
            this.transparency_bar.Maximum = 100;
            this.transparency_bar.Name = "transparency_bar";
            this.transparency_bar.Size = new System.Drawing.Size(119, 45);
            this.transparency_bar.TabIndex = 12;
            this.transparency_bar.Scroll += new System.EventHandler(this.transparency_bar_Scroll);
            // 
            // debug_box
            // 
            this.debug_box.Location = new System.Drawing.Point(563, 12);
            this.debug_box.Multiline = true;
            this.debug_box.Name = "debug_box";
            this.debug_box.Size = new System.Drawing.Size(145, 52);
            this.debug_box.TabIndex = 9;
            this.debug_box.Visible = false;
            // 
            // screenshot_button
            // 
            this.screenshot_button.Location = new System.Drawing.Point(433, 41);
            this.screenshot_button.Name = "screenshot_button";
            this.screenshot_button.Size = new System.Drawing.Size(86, 22);
            this.screenshot_button.TabIndex = 10;
            this.screenshot_button.Text = "screenshot";
            this.screenshot_button.UseVisualStyleBackColor = true;
            this.screenshot_button.Click += new System.EventHandler(this.screenshot_button_Click);
            // 
            // spline_smooth_numericUpDown
            // 
            this.spline_smooth_numericUpDown.Location = new System.Drawing.Point(119, 38);
            this.spline_smooth_numericUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.spline_smooth_numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spline_smooth_numericUpDown.Name = "spline_smooth_numericUpDown";
            this.spline_smooth_numericUpDown.Size = new System.Drawing.Size(32, 20);
            this.spline_smooth_numericUpDown.TabIndex = 23;
            this.spline_smooth_numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spline_smooth_numericUpDown.ValueChanged += new System.EventHandler(this.spline_smooth_numericUpDown_ValueChanged);
            // 
            // spline_smooth_label
            // 
            this.spline_smooth_label.AutoSize = true;
            this.spline_smooth_label.Location = new System.Drawing.Point(12, 42);
            this.spline_smooth_label.Name = "spline_smooth_label";
            this.spline_smooth_label.Size = new System.Drawing.Size(101, 13);
            this.spline_smooth_label.TabIndex = 24;
            this.spline_smooth_label.Text = "spline smooth faktor";
            // 
            // view_panel
            // 
            this.view_panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.view_panel.Controls.Add(this.lenses_label);
            this.view_panel.Controls.Add(this.lenses_listBox);
            this.view_panel.Controls.Add(this.transparency_bar);
            this.view_panel.Controls.Add(this.transparency_label);
            this.view_panel.Controls.Add(this.invert_button);
            this.view_panel.Controls.Add(this.edges_bar);
            this.view_panel.Controls.Add(this.edges_label);
            this.view_panel.Location = new System.Drawing.Point(-1, 280);
            this.view_panel.Name = "view_panel";
            this.view_panel.Size = new System.Drawing.Size(129, 277);
            this.view_panel.TabIndex = 27;
            this.view_panel.Paint += new System.Windows.Forms.PaintEventHandler(this.view_panel_Paint);
            // 
            // lenses_label
            // 
            this.lenses_label.AutoSize = true;
            this.lenses_label.Location = new System.Drawing.Point(12, 185);
            this.lenses_label.Name = "lenses_label";
            this.lenses_label.Size = new System.Drawing.Size(37, 13);
            this.lenses_label.TabIndex = 27;
            this.lenses_label.Text = "lenses";
            // 
            // lenses_listBox
            // 
            this.lenses_listBox.FormattingEnabled = true;
            this.lenses_listBox.Location = new System.Drawing.Point(1, 201);
            this.lenses_listBox.Name = "lenses_listBox";
            this.lenses_listBox.Size = new System.Drawing.Size(121, 69);
            this.lenses_listBox.TabIndex = 26;
            this.lenses_listBox.SelectedIndexChanged += new System.EventHandler(this.lens_listBox_SelectedIndexChanged);
            // 
            // check_magiclens
            // 
            this.check_magiclens.AutoSize = true;
            this.check_magiclens.Location = new System.Drawing.Point(243, 41);
            this.check_magiclens.Name = "check_magiclens";
            this.check_magiclens.Size = new System.Drawing.Size(76, 17);
            this.check_magiclens.TabIndex = 28;
            this.check_magiclens.Text = "magic lens";
            this.check_magiclens.UseVisualStyleBackColor = true;
            this.check_magiclens.CheckedChanged += new System.EventHandler(this.checkmagiclens_CheckedChanged);
            // 
            // tools_controls
            // 
            this.tools_controls.Controls.Add(this.tools_tabPage);
            this.tools_controls.Location = new System.Drawing.Point(732, 42);
            this.tools_controls.Name = "tools_controls";
            this.tools_controls.SelectedIndex = 0;
            this.tools_controls.Size = new System.Drawing.Size(139, 647);
            this.tools_controls.TabIndex = 29;
            // 
            // tools_tabPage
            // 
            this.tools_tabPage.AutoScroll = true;
            this.tools_tabPage.Controls.Add(this.distort_panel);
            this.tools_tabPage.Controls.Add(this.view_panel);
            this.tools_tabPage.Location = new System.Drawing.Point(4, 22);
            this.tools_tabPage.Name = "tools_tabPage";
            this.tools_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.tools_tabPage.Size = new System.Drawing.Size(131, 621);
            this.tools_tabPage.TabIndex = 0;
            this.tools_tabPage.Text = "tools";
            this.tools_tabPage.UseVisualStyleBackColor = true;
            // 
            // check_selected_on_top
            // 
            this.check_selected_on_top.AutoSize = true;
            this.check_selected_on_top.Checked = true;
            this.check_selected_on_top.CheckState = System.Windows.Forms.CheckState.Checked;
            this.check_selected_on_top.Location = new System.Drawing.Point(325, 42);
            this.check_selected_on_top.Name = "check_selected_on_top";
            this.check_selected_on_top.Size = new System.Drawing.Size(99, 17);
            this.check_selected_on_top.TabIndex = 30;
            this.check_selected_on_top.Text = "selected on top";
            this.check_selected_on_top.UseVisualStyleBackColor = true;
            this.check_selected_on_top.CheckedChanged += new System.EventHandler(this.check_selected_on_top_CheckedChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 732);
            this.Controls.Add(this.check_selected_on_top);
            this.Controls.Add(this.tools_controls);
            this.Controls.Add(this.check_magiclens);
            this.Controls.Add(this.spline_smooth_label);
            this.Controls.Add(this.check_show_grid);
            this.Controls.Add(this.spline_smooth_numericUpDown);
            this.Controls.Add(this.screenshot_button);
            this.Controls.Add(this.debug_box);
            this.Controls.Add(this.picture_controls);
            this.Controls.Add(this.gl_control);
            this.Controls.Add(this.Main_menuStrip);
            this.DoubleBuffered = true;
            this.MainMenuStrip = this.Main_menuStrip;
            this.Name = "MainForm";
            this.Text = "PhotoDistorter";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.MouseLeave += new System.EventHandler(this.MainForm_MouseLeave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.picture_controls.ResumeLayout(false);
            this.Main_menuStrip.ResumeLayout(false);
            this.Main_menuStrip.PerformLayout();
            this.distort_panel.ResumeLayout(false);
            this.distort_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beier_neely_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.edges_bar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparency_bar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spline_smooth_numericUpDown)).EndInit();
            this.view_panel.ResumeLayout(false);
            this.view_panel.PerformLayout();
            this.tools_controls.ResumeLayout(false);
            this.tools_tabPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }





    }
}
