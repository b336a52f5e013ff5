/*
 * Holds a texture-mapped, deformable grid of 2D points over an image and draws it with
 * immediate-mode OpenGL. The constructor lays the grid out evenly over the image size and keeps a
 * second copy as rest positions. Each draw expands grid into a denser smooth_grid with alglib
 * Akima or cubic splines. It then shifts and scales that grid by the camera into
 * viewport_transformed_smooth_grid and emits one textured quad per cell, optionally with red cell
 * edges. drawMeshForPicking draws the same quads coloured by texture coordinate and rebuilds
 * smooth_grid only when the factor changes.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using OpenTK.Platform;
using System.Diagnostics;
using Boolean = System.Boolean;

namespace PhotoDistorter
{
    public class ImageMesh
    {
        /// <summary>
        /// OpenGL texture name that drawMesh binds first; drawMeshForPicking does not bind it.
        /// </summary>
        public int texture;
        /// <summary>
        /// Node count per axis of grid and grid_at_start. Steps and cell sizes divide by each value
        /// minus one, so each needs at least 2.
        /// </summary>
        public Point grid_dim;

        // Mathematical datastructure //
        public VecF2D[,] grid_at_start;
        /// <summary>
        /// Current node positions in image pixels; drawMesh smooths and draws from this array on
        /// every call.
        /// </summary>
        public VecF2D[,] grid;
        /// <summary>
        /// Sized grid_dim times smooth_faktor in each direction. viewport_transformed_smooth_grid
        /// always has the same shape and holds the screen-space version.
        /// </summary>
        public VecF2D[,] smooth_grid;
        public VecF2D[,] viewport_transformed_smooth_grid;
        /// <summary>
        /// Subdivision per axis of smooth_grid. When the factor passed to a draw method differs
        /// from this value, both smooth arrays are reallocated.
        /// </summary>
        public int smooth_faktor;
        /// <summary>
        /// Distance between neighbouring nodes in 0..1 texture space: 5 nodes give 1/4 = 0.25. Set
        /// only in the constructor.
        /// </summary>
        public float x_step;
        public float y_step;
        /// <summary>
        /// Cell size in image pixels: a 400-pixel-wide image on 5 nodes gives 100.
        /// </summary>
        public float quad_size_x;
        public float quad_size_y;



        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Leaves every array null and grid_dim at (0,0); drawMesh reads grid, so it needs the
        /// arrays the other constructor creates.
        /// </summary>
        public ImageMesh()
        {

        }

        /// <summary>
        /// Builds all four arrays at grid_dim with factor 1, so the smooth arrays keep the grid's
        /// shape until a draw asks for another factor.
        /// </summary>
        public ImageMesh(int texture_,Point grid_dim_,Point image_dim_)
        {
            texture = texture_;
            grid_dim = grid_dim_;

            grid = new VecF2D[grid_dim.X, grid_dim.Y];
            smooth_grid = new VecF2D[grid_dim.X, grid_dim.Y];
            viewport_transformed_smooth_grid = new VecF2D[grid_dim.X, grid_dim.Y];
            grid_at_start = new VecF2D[grid_dim.X, grid_dim.Y];
            smooth_faktor = 1;
            

            x_step = 1.0f/((float)grid_dim.X-1f);
            y_step = 1.0f/((float)grid_dim.Y-1f);

            quad_size_x = image_dim_.X/((float)grid_dim.X-1f);
            quad_size_y = image_dim_.Y/((float)grid_dim.Y-1f);
            
            
            
            // Must run before the copy loop below, which reads grid_at_start.
            fillGrid(image_dim_);

            for (int x = 0; x < grid_dim.X; x++)
            {
                for (int y = 0; y < grid_dim.Y; y++)
                {
                    // Smooth and viewport grids start at the rest positions, and the first
                    // drawMesh call overwrites both.
                    smooth_grid[x, y] = grid_at_start[x, y].clone();
                    viewport_transformed_smooth_grid[x, y] = grid_at_start[x, y].clone();
                }
            }

            
        }

        /// <summary>
        /// Places nodes evenly from (0,0) to the image size. A 400x300 image on a 5x4 grid gives
        /// 100x100 cells and puts node (4,3) at (400,300). The local cell sizes repeat the
        /// constructor's field values.
        /// </summary>
        private void fillGrid(Point image_dim_)
        {
            float quad_size_x = (float)image_dim_.X / ((float)grid_dim.X - 1.0f);
            float quad_size_y = (float)image_dim_.Y / ((float)grid_dim.Y - 1.0f);

            for (int x = 0; x < grid_dim.X; x++)
            {
                for (int y = 0; y < grid_dim.Y; y++)
                {
                    // grid and grid_at_start each get their own objects, so later edits to one
                    // don't reach the other.
                    grid[x, y] = new VecF2D(quad_size_x * x, quad_size_y*y);
                    grid_at_start[x, y] = new VecF2D(quad_size_x * x, quad_size_y * y);

                }
            }


        }

        /// <summary>
        /// A factor of 1 makes smooth_grid an index-for-index copy of grid, and larger factors
        /// multiply each dimension.
        /// </summary>
        public void drawMesh(Viewport_Display_Info _viewport_display_info, Boolean _render_grid ,int _smooth_faktor)
        {
            GL.BindTexture(TextureTarget.Texture2D, texture);
            
            if (smooth_faktor != _smooth_faktor)
            {
                smooth_faktor = _smooth_faktor;
                smooth_grid = new VecF2D[grid.GetLength(0) * smooth_faktor, grid.GetLength(1) * smooth_faktor];
                viewport_transformed_smooth_grid = new VecF2D[grid.GetLength(0) * smooth_faktor, grid.GetLength(1) * smooth_faktor];

                // Every slot is filled, since createSplineSmoothedGrid only sets coordinates on
                // existing objects.
                for (int w = 0; w < grid.GetLength(0) * smooth_faktor; w++)
                {
                    for (int h = 0; h < grid.GetLength(1) * smooth_faktor; h++)
                    {
                        smooth_grid[w, h] = new VecF2D();
                        viewport_transformed_smooth_grid[w, h] = new VecF2D();
                    }
                }
                createSplineSmoothedGrid(ref grid,ref smooth_grid,_smooth_faktor);
            }
            // Runs on every call so that changes to grid since the last frame reach smooth_grid.
            createSplineSmoothedGrid(ref grid, ref smooth_grid, _smooth_faktor);

            

            // Viewport mapping is (point - camera) * zoom: camera (100,50) at zoom 2 sends
            // (150,80) to (100,60).
            for (int x = 0; x < smooth_grid.GetLength(0); x++)
            {
                for (int y = 0; y < smooth_grid.GetLength(1); y++)
                {
                    viewport_transformed_smooth_grid[x, y].X = (smooth_grid[x, y].X - _viewport_display_info.camera_position.X) * _viewport_display_info.zoom_factor;
                    viewport_transformed_smooth_grid[x, y].Y = (smooth_grid[x, y].Y - _viewport_display_info.camera_position.Y) * _viewport_display_info.zoom_factor;
                }
            }



            // Texture coordinates advance evenly from 0 to 1 over the smooth grid, whatever the
            // vertex positions, so the image stretches with the deformed cells; 9 columns give a
            // step of 1/8.
            float inv_x_step = 1.0f/((float)smooth_grid.GetLength(0) - 1f);
            float inv_y_step = 1.0f / ((float)smooth_grid.GetLength(1) - 1f);

            float x_t = 0.0f;

            // Loops stop one short of each size because every cell uses its own node and the next
            // one in x and in y.
            for (int x = 0; x < smooth_grid.GetLength(0) - 1; x++)
            {
                // y_t restarts for each column while x_t carries across columns, so cell (x,y)
                // starts at about (x*inv_x_step, y*inv_y_step).
                float y_t = 0.0f;

                for (int y = 0; y < smooth_grid.GetLength(1) - 1; y++)
                {
                    // Corners go (x,y), (x,y+1), (x+1,y+1), (x+1,y), each paired with its texture
                    // coordinate below.
                    float p1_x = viewport_transformed_smooth_grid[x, y].X;
                    float p1_y = viewport_transformed_smooth_grid[x, y].Y;
                    float p2_x = viewport_transformed_smooth_grid[x, y + 1].X;
                    float p2_y = viewport_transformed_smooth_grid[x, y + 1].Y;
                    float p3_x = viewport_transformed_smooth_grid[x + 1, y + 1].X;
                    float p3_y = viewport_transformed_smooth_grid[x + 1, y + 1].Y;
                    float p4_x = viewport_transformed_smooth_grid[x + 1, y].X;
                    float p4_y = viewport_transformed_smooth_grid[x + 1, y].Y;

                    GL.Begin(BeginMode.Quads);

                    GL.TexCoord2(x_t, y_t);
                    GL.Vertex2(p1_x, p1_y);

                    GL.TexCoord2(x_t, y_t + inv_y_step);
                    GL.Vertex2(p2_x, p2_y);

                    GL.TexCoord2(x_t + inv_x_step, y_t + inv_y_step);
                    GL.Vertex2(p3_x, p3_y);

                    GL.TexCoord2(x_t + inv_x_step, y_t);
                    GL.Vertex2(p4_x, p4_y);

                    GL.End();
                    y_t += inv_y_step;

                }

                x_t += inv_x_step;
            }

            if (_render_grid)
            {
                // The uniform aktiv is set to -1 while the lines draw and back to 1 after them.
                GL.Uniform1(GL.GetUniformLocation(3, "aktiv"), -1);

                for (int x = 0; x < smooth_grid.GetLength(0) - 1; x++)
                {
                    for (int y = 0; y < smooth_grid.GetLength(1) - 1; y++)
                    {
                        float p1_x = viewport_transformed_smooth_grid[x, y].X;
                        float p1_y = viewport_transformed_smooth_grid[x, y].Y;
                        float p2_x = viewport_transformed_smooth_grid[x, y + 1].X;
                        float p2_y = viewport_transformed_smooth_grid[x, y + 1].Y;
                        float p3_x = viewport_transformed_smooth_grid[x + 1, y + 1].X;
                        float p3_y = viewport_transformed_smooth_grid[x + 1, y + 1].Y;
                        float p4_x = viewport_transformed_smooth_grid[x + 1, y].X;
                        float p4_y = viewport_transformed_smooth_grid[x + 1, y].Y;

                        GL.LineWidth(1);
                        GL.Color3(Color.Red);
                        // Each cell draws its edge along y (p1-p2) and its edge along x (p4-p1).
                        // Only the last column and last row add their far edges, so each edge is
                        // drawn once.
                        GL.Begin(BeginMode.Lines);

                        GL.Vertex2(p1_x, p1_y);
                        GL.Vertex2(p2_x, p2_y);

                        GL.End();

                        GL.Begin(BeginMode.Lines);
                        GL.Vertex2(p4_x, p4_y);
                        GL.Vertex2(p1_x, p1_y);
                        GL.End();

                        if (x == smooth_grid.GetLength(0) - 2)
                        {
                            GL.Begin(BeginMode.Lines);
                            GL.Vertex2(p3_x, p3_y);
                            GL.Vertex2(p4_x, p4_y);
                            GL.End();
                        }

                        if (y == smooth_grid.GetLength(1) - 2)
                        {
                            GL.Begin(BeginMode.Lines);
                            GL.Vertex2(p2_x, p2_y);
                            GL.Vertex2(p3_x, p3_y);
                            GL.End();
                        }

                    }
                }

                GL.Color3(Color.Transparent);
                GL.Uniform1(GL.GetUniformLocation(3, "aktiv"), 1);

            }
        }

        /// <summary>
        /// Draws the same mesh without a texture, giving each vertex the colour (u, v, 1), where u
        /// and v are its texture coordinates, so red and green across a quad follow its position in
        /// the image. Without a factor change it reuses smooth_grid as last built, so grid edits
        /// since then are not shown.
        /// </summary>
        public void drawMeshForPicking(Viewport_Display_Info _viewport_display_info, Boolean _render_grid, int _smooth_faktor)
        {
            if (smooth_faktor != _smooth_faktor)
            {
                smooth_faktor = _smooth_faktor;
                smooth_grid = new VecF2D[grid.GetLength(0) * smooth_faktor, grid.GetLength(1) * smooth_faktor];
                viewport_transformed_smooth_grid = new VecF2D[grid.GetLength(0) * smooth_faktor, grid.GetLength(1) * smooth_faktor];

                for (int w = 0; w < grid.GetLength(0) * smooth_faktor; w++)
                {
                    for (int h = 0; h < grid.GetLength(1) * smooth_faktor; h++)
                    {
                        smooth_grid[w, h] = new VecF2D();
                        viewport_transformed_smooth_grid[w, h] = new VecF2D();
                    }
                }
                createSplineSmoothedGrid(ref grid, ref smooth_grid, _smooth_faktor);
            }

            for (int x = 0; x < smooth_grid.GetLength(0); x++)
            {
                for (int y = 0; y < smooth_grid.GetLength(1); y++)
                {
                    viewport_transformed_smooth_grid[x, y].X = (smooth_grid[x, y].X - _viewport_display_info.camera_position.X) * _viewport_display_info.zoom_factor;
                    viewport_transformed_smooth_grid[x, y].Y = (smooth_grid[x, y].Y - _viewport_display_info.camera_position.Y) * _viewport_display_info.zoom_factor;
                }
            }

            float inv_x_step = 1.0f / ((float)smooth_grid.GetLength(0) - 1f);
            float inv_y_step = 1.0f / ((float)smooth_grid.GetLength(1) - 1f);

            float x_t = 0.0f;

            for (int x = 0; x < smooth_grid.GetLength(0) - 1; x++)
            {
                float y_t = 0.0f;

                for (int y = 0; y < smooth_grid.GetLength(1) - 1; y++)
                {
                    float p1_x = viewport_transformed_smooth_grid[x, y].X;
                    float p1_y = viewport_transformed_smooth_grid[x, y].Y;
                    float p2_x = viewport_transformed_smooth_grid[x, y + 1].X;
                    float p2_y = viewport_transformed_smooth_grid[x, y + 1].Y;
                    float p3_x = viewport_transformed_smooth_grid[x + 1, y + 1].X;
                    float p3_y = viewport_transformed_smooth_grid[x + 1, y + 1].Y;
                    float p4_x = viewport_transformed_smooth_grid[x + 1, y].X;
                    float p4_y = viewport_transformed_smooth_grid[x + 1, y].Y;

                    GL.Begin(BeginMode.Quads);

                    GL.Color3(x_t, y_t, 1.0f);
                    GL.Vertex2(p1_x, p1_y);

                    GL.Color3(x_t, y_t + inv_y_step, 1.0f);
                    GL.Vertex2(p2_x, p2_y);

                    GL.Color3(x_t + inv_x_step, y_t + inv_y_step, 1.0f);
                    GL.Vertex2(p3_x, p3_y);

                    GL.Color3(x_t + inv_x_step, y_t, 1.0f);
                    GL.Vertex2(p4_x, p4_y);

                    GL.End();
                    y_t += inv_y_step;

                }

                x_t += inv_x_step;
            }
        }

        /// <summary>
        /// The destination must already be sized (source size * _smooth_faktor) in each direction
        /// and hold an object in every slot.
        /// </summary>
        public void createSplineSmoothedGrid(ref VecF2D[,] _source_grid ,ref VecF2D[,] _destination_smooth_grid,int _smooth_faktor)
        {

            // A factor of 1 or less copies values index for index, so the destination needs at
            // least the source's size.
            if (_smooth_faktor <= 1)
            {
                for (int x = 0; x < _source_grid.GetLength(0); x++)
                {
                    for (int y = 0; y < _source_grid.GetLength(1); y++)
                    {
                        _destination_smooth_grid[x, y].setXY(_source_grid[x, y].X, _source_grid[x, y].Y);

                    }
                }
                return;
            }



            // ts and ts_y hold node indices 0..n-1 as spline parameters; x_temp and y_temp hold X
            // and Y coordinates, not directions.
            double[] ts = new double[_source_grid.GetLength(0)];
            double[] ts_y = new double[_source_grid.GetLength(1)];
            int tsize = _source_grid.GetLength(0);
            int tsize_y = _source_grid.GetLength(1);
            alglib.spline1d.spline1dinterpolant p = new alglib.spline1d.spline1dinterpolant();
            alglib.spline1d.spline1dinterpolant p_y = new alglib.spline1d.spline1dinterpolant();
            double[] x_temp = new double[_source_grid.GetLength(0)];
            double[] y_temp = new double[_source_grid.GetLength(0)];




            // Pass one fits a spline along each source row and writes only every _smooth_faktor-th
            // destination row.
            for (int y = 0; y < _destination_smooth_grid.GetLength(1); y = y + _smooth_faktor)
            {
                for (int z = 0; z < tsize; z++)
                {
                    x_temp[z] = _source_grid[z, y / _smooth_faktor].X;
                    y_temp[z] = _source_grid[z, y / _smooth_faktor].Y;
                    ts[z] = z;
                }
                // More than two nodes use Akima, and two or fewer fall back to a cubic spline.
                if (ts.Count() > 2)
                {
                    alglib.spline1d.spline1dbuildakima(ts, x_temp, tsize, ref p);
                    alglib.spline1d.spline1dbuildakima(ts, y_temp, tsize, ref p_y);
                }
                else
                {
                    alglib.spline1d.spline1dbuildcubic(ts, x_temp,tsize , 0, 1, 0, -1.0, ref p);
                    alglib.spline1d.spline1dbuildcubic(ts, y_temp,tsize, 0, 1, 0, -1.0, ref p_y);
                }
                for (int x = 0; x < _destination_smooth_grid.GetLength(0); x++)
                {

                    


                    // Spreads destination columns evenly over parameter 0..tsize-1. 5 source
                    // columns at factor 2 give 10 columns and u = x*4/9, so column 9 lands on the
                    // last node.
                    double u = (double)x * ((double)(tsize - 1) / ((double)_destination_smooth_grid.GetLength(0) - 1.0));

                    _destination_smooth_grid[x, y].X = (float)alglib.spline1d.spline1dcalc(ref p, u);
                    _destination_smooth_grid[x, y].Y = (float)alglib.spline1d.spline1dcalc(ref p_y, u);
                }

            }

            // Pass two fits along columns, so the buffers are resized to the source row count.
            x_temp = new double[_source_grid.GetLength(1)];
            y_temp = new double[_source_grid.GetLength(1)];

            // Pass two reads only the rows pass one wrote (0, f, 2f, ...) as nodes at parameters
            // 0, 1, 2, ..., then refills every row of the column, anchor rows included.
            for (int x = 0; x < _destination_smooth_grid.GetLength(0); x++)
            {
                for (int y = 0; y < tsize_y; y++)
                {
                    x_temp[y] = (_destination_smooth_grid[x, y * _smooth_faktor].X);
                    y_temp[y] = (_destination_smooth_grid[x, y * _smooth_faktor].Y);
                    ts_y[y] = y;
                }

                if (ts_y.Count() > 2)
                {
                    alglib.spline1d.spline1dbuildakima(ts_y, x_temp, tsize_y, ref p);
                    alglib.spline1d.spline1dbuildakima(ts_y, y_temp, tsize_y, ref p_y);
                }
                else
                {
                    alglib.spline1d.spline1dbuildcubic(ts_y, x_temp, tsize_y, 0, 1.0, 0, -1.0, ref p);
                    alglib.spline1d.spline1dbuildcubic(ts_y, y_temp, tsize_y, 0, 1.0, 0, -1.0, ref p_y);
                }
                for (int y = 0; y < _destination_smooth_grid.GetLength(1); ++y)
                {

                    // Rows spread evenly over 0..tsize_y-1. 4 source rows at factor 3 give 12 rows
                    // and t = y*3/11, so row 9, an anchor from pass one, is resampled at about
                    // 2.45, while row 11 lands on node 3.
                    _destination_smooth_grid[x, y].X = (float)alglib.spline1d.spline1dcalc(ref p, (double)y * (((double)tsize_y - 1.0) / ((double)_destination_smooth_grid.GetLength(1) - 1.0)));
                    _destination_smooth_grid[x, y].Y = (float)alglib.spline1d.spline1dcalc(ref p_y, (double)y * (((double)tsize_y - 1.0) / ((double)_destination_smooth_grid.GetLength(1) - 1.0)));

                }
            }

        }

        public void Dispose()
        {

        }

    }
}
