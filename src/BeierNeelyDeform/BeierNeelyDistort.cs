/*
 * Moves each node of a destination grid by a weighted average of control-point displacements. For
 * each source node, every current and destination point pair adds its displacement, weighted by
 * (1/(a + distance))^b, where distance runs from the node to the current point. The weighted sum
 * divided by the weight sum is added to the matching destination node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using PhotoDistorter;

namespace BeierNeelyDeform
{
    class BeierNeelyDistort
    {
        public static void applyBeierNeelyDistort(ref VecF2D[,] _grid_source, ref VecF2D[,] _grid_destination, LinkedList<VecF2D> _points_current, LinkedList<VecF2D> _points_destination,float _beier_neely_parameter_a, float _beier_neely_parameter_b)
        {
            // Grids of different shape leave the destination unchanged.
            if (_grid_source.GetLength(0) != _grid_destination.GetLength(0) || _grid_source.GetLength(1) != _grid_destination.GetLength(1))
                return;

            int dim_x = _grid_source.GetLength(0);
            int dim_y = _grid_source.GetLength(1);

            VecF2D temp_sum = new VecF2D(0,0);

            for (int x = 0; x < dim_x; ++x)
            {
                for (int y = 0; y < dim_y; ++y)
                {
                    VecF2D current_v = _grid_source[x, y];
                    
                    // temp_sum is shared across nodes, so it is zeroed for each node.
                    temp_sum.setXY(0, 0);
                    float nenner = 0;
                    // _points_destination is read with the same index i, so it must hold at least
                    // as many points as _points_current.
                    for (int i = 0; i < _points_current.Count(); ++i)
                    {
                        float dist = (float)Math.Sqrt( Math.Pow(current_v.X - _points_current.ElementAt(i).X,2) + Math.Pow(current_v.Y - _points_current.ElementAt(i).Y,2));
                        // A larger b lets near points dominate. With a=1 and b=1, a point at
                        // distance 0 with displacement (4,0) weighs 1 and one at distance 1 with
                        // displacement (0,0) weighs 0.5, so x moves by 4/1.5 ≈ 2.67.
                        float weight = (float)Math.Pow( (1/(_beier_neely_parameter_a + dist)),_beier_neely_parameter_b);

                        nenner += weight;
                        temp_sum.X += (_points_destination.ElementAt(i).X - _points_current.ElementAt(i).X) * weight;
                        temp_sum.Y += (_points_destination.ElementAt(i).Y - _points_current.ElementAt(i).Y) * weight;
                    }

                    // With no control points, nenner stays 0 and nothing is added. The result
                    // is added, so the destination should start out equal to the source.
                    if (nenner == 0)
                        continue;
                    _grid_destination[x,y].X +=  temp_sum.X/nenner ;
                    _grid_destination[x,y].Y +=  temp_sum.Y/nenner ;
                }
            }
        }
    }
}
