/*
 * Deforms a grid of 2D vertices by moving least squares, driven by control points, in affine,
 * similarity and rigid variants. Each variant is split into a precompute method, run once for the
 * original control points p and the grid v, and an apply method, run after each edit with the
 * moved points q. The precompute builds inverse-distance weights, can average them across groups
 * of vertices, and computes a weighted centroid per vertex. It then folds everything that does not
 * depend on q into an MLS_Struct. The caller fills or replaces that struct's q array, in the same
 * column order as p, and calls the matching apply method. That method computes the centroids of q
 * and sums the stored coefficients to give deformed vertex positions in a buffer owned by the
 * struct.
 */
using System;
using System.Linq;

namespace MlsDistort
{
    /// <summary>
    /// Holds only static methods; all data passes through arguments and the returned MLS_Struct, so
    /// separate structs do not interfere with each other.
    /// </summary>
    class MLSDistort
    {
        /// <summary>
        /// Move Least Squares Image Deformation Using Affine Deformations
        /// </summary>
        public static MLS_Struct preComputeMLSAffine(double[,] _grid, double[,] _current_points)
        {
            return MLSDistort.preComputeMLSAffine(_grid, _current_points, null);
        }
        /// <summary>
        /// Layout used throughout: _grid and _current_points have two rows, row 0 x and row 1 y,
        /// with one column per vertex or control point; weights are indexed [control point,
        /// vertex]. This needs more than two control points; with two or fewer, the returned struct
        /// keeps all fields null.
        /// </summary>
        public static MLS_Struct preComputeMLSAffine(double[,] _grid, double[,] _current_points, int[][] _inflexible_regions)
        {
            double[,] _points = _current_points;

            MLS_Struct mls_struct = new MLS_Struct();

            if (_points.GetLength(1) > 2)
            {
                double[,] weights = computeWeights(_points, _grid); //Step 1: compute weights
                // Any exception from the region step is swallowed and the assignment is skipped,
                // so weights stays as computed. This includes null regions, where the call throws,
                // and out-of-range indices.
                try
                {
                    weights = setInflexibleRegions(weights, _inflexible_regions);
                }
                catch (Exception)
                {

                }

                // p_star has one weighted centroid per vertex, because each vertex weighs the
                // control points differently.
                double[,] p_star = computeCentroids(_points, weights); //Step 2: compute the pType centroid

                // M1 is v minus p_star for each vertex, the vertex position relative to its own
                // centroid.
                double[,] M1 = new double[_grid.GetLength(0), _grid.GetLength(1)];
                for (int i = 0; i < _grid.GetLength(0); i++)
                {
                    for (int j = 0; j < _grid.GetLength(1); j++)
                    {
                        M1[i, j] = _grid[i, j] - p_star[i, j];
                    }
                }

                double[,] a = new double[1, p_star.GetLength(1)];
                double[,] b = new double[1, p_star.GetLength(1)];
                double[,] d = new double[1, p_star.GetLength(1)];

                // p_hat[i] is a 2 by G array: control point i relative to the centroid of every
                // vertex.
                double[][,] p_hat = new double[_points.GetLength(1)][,];
                for (int i = 0; i < _points.GetLength(1); i++ )
                {
                    p_hat[i] = new double[2, _grid.GetLength(1)];
                }


                a = new double[1, _grid.GetLength(1)];
                b = new double[1, _grid.GetLength(1)];
                d = new double[1, _grid.GetLength(1)];

                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    for (int j = 0; j < p_star.GetLength(1); j++)
                    {
                        p_hat[i][0, j] = _points[0, i] - p_star[0, j];
                        p_hat[i][1, j] = _points[1, i] - p_star[1, j];
                    }
                    // a, b and d accumulate the symmetric 2x2 matrix sum of w * p_hat * p_hat^T
                    // for each vertex: a is the xx term, b the xy term and d the yy term.
                    for (int j = 0; j < p_star.GetLength(1); j++)
                    {
                        a[0, j] += weights[i, j] * p_hat[i][0, j] * p_hat[i][0, j];
                        b[0, j] += weights[i, j] * p_hat[i][0, j] * p_hat[i][1, j];
                        d[0, j] += weights[i, j] * p_hat[i][1, j] * p_hat[i][1, j];
                    }
                }

                // Determinant of that matrix per vertex; it is zero, for example, when all control
                // points lie on one line.
                double[,] hold_det_of_M = new double[1, a.GetLength(1)];
                for (int j = 0; j < a.GetLength(1); j++)
                {
                    hold_det_of_M[0, j] = (((a[0, j] * d[0, j]) - (b[0, j] * b[0, j])));
                }

                double[,] Ma = new double[1, hold_det_of_M.GetLength(1)];
                double[,] Mb = new double[1, hold_det_of_M.GetLength(1)];
                double[,] Mc = new double[1, hold_det_of_M.GetLength(1)];

                for (int j = 0; j < hold_det_of_M.GetLength(1); j++)
                {
                    // Only an exact zero is replaced by the small constant; nearly singular
                    // matrices still give very large inverse entries.
                    if (hold_det_of_M[0, j] == 0)
                        hold_det_of_M[0, j] = 5.562684646268003e-309; //prevent divide by zero
                    // Ma, Mb and Mc are the inverse's entries, [[d, -b], [-b, a]] / det, with Mb
                    // serving both off-diagonal places.
                    Ma[0, j] = d[0, j] / hold_det_of_M[0, j];
                    Mb[0, j] =  b[0,j] / hold_det_of_M[0,j] * -1;
                    Mc[0, j] = a[0, j] / hold_det_of_M[0, j];
                }

                //MatrixMultiply
                double[,] F1 = new double[2, _grid.GetLength(1)];
                // F1 is (v - p_star) as a row vector times the inverse matrix, one per vertex.
                for (int j = 0; j < _grid.GetLength(1); j++)
                {
                    F1[0, j] = M1[0,j] * Ma[0,j] + M1[1,j] * Mb[0,j];
                    F1[1, j] = M1[0, j] * Mb[0, j] + M1[1, j] * Mc[0, j];
                }

                //MatrixMultiply
                double[,] A_affine = new double[_points.GetLength(1), _grid.GetLength(1)];
                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    for (int j = 0; j < _grid.GetLength(1); j++)
                    {
                        // A_affine[i, j] is the scalar that control point i contributes at vertex
                        // j: F1 dotted with p_hat, times w. It depends only on p and v, which lets
                        // the apply step be a plain weighted sum over q_hat.
                        A_affine[i, j] = ((F1[0, j] * p_hat[i][0, j]) + (F1[1, j] * p_hat[i][1, j])) * weights[i, j];
                    }
                }

                mls_struct.a = a;
                mls_struct.A_affine = A_affine;
                mls_struct.b = b;
                mls_struct.d = d;
                mls_struct.M1 = M1;
                mls_struct.F1 = F1;
                mls_struct.p = _points;
                mls_struct.p_hat = p_hat;
                mls_struct.p_star = p_star;
                mls_struct.v = _grid;
                mls_struct.w = weights;
                // q starts as zeros; fill it, or replace it with a 2 by P array, with the moved
                // control points before calling applyMLSAffine.
                mls_struct.q = new double[2, _points.GetLength(1)];

                mls_struct.q_star = new double[2, p_star.GetLength(1)];
                mls_struct.q_hat = new double[2, p_star.GetLength(1)];

                mls_struct.fv = new double[2, _grid.GetLength(1)];
                mls_struct.fv2 = new double[2, _grid.GetLength(1)]; //MLS_Rigid (temp holder)

                mls_struct.normof_fv2_ = new double[1, _grid.GetLength(1)]; //MLS_Rigid

                // Ia to Id keep the inverse matrix entries; Ib and Ic reference the same array
                // because the matrix is symmetric.
                mls_struct.Ia = Ma;
                mls_struct.Ib = Mb;
                mls_struct.Ic = Mb;
                mls_struct.Id = Mc;

                mls_struct.Ma = new double[_grid.GetLength(1)];
                mls_struct.Mb = new double[_grid.GetLength(1)];
                mls_struct.Mc = new double[_grid.GetLength(1)];
                mls_struct.Md = new double[_grid.GetLength(1)];

            }
            // The struct is returned by value, but its fields are array references, so copies of
            // it share the same buffers.
            return mls_struct;
        }
        /// <summary>
        /// Computes f(v) = q_star + sum over i of A_affine[i, v] * q_hat_i for every vertex. The
        /// result is the struct's own fv buffer and is overwritten by the next call, so copy it to
        /// keep it. The struct must come from a preComputeMLSAffine call that had enough points;
        /// otherwise q is null and the first GetLength call throws.
        /// </summary>
        public static double[,] applyMLSAffine(ref MLS_Struct mls_struct)
        {
            double[,] _current_points = mls_struct.q;
            // A point count that differs from the precomputed one cannot use the stored
            // coefficients, so the undeformed grid v is returned instead; this is the caller's
            // original array.
            if (_current_points.GetLength(1) != mls_struct.p.GetLength(1))
            {
                return mls_struct.v;
            }
            //compute, store q_star, return new v list
            double[,] q_star = MLSDistort.computeCentroids(ref mls_struct.q_star, _current_points, mls_struct.w);
            double[,] fv = mls_struct.fv;

            //transfer. possibility to replace this function at a later time
            for (int i = 0; i < fv.GetLength(0); i++)
            {
                for (int j = 0; j < fv.GetLength(1); j++)
                {
                    fv[i, j] = q_star[i, j];
                }
            }
            //end---------------

            double[,] q_hat = mls_struct.q_hat;

            for (int i = 0; i < _current_points.GetLength(1); i++)
            {
                // One q_hat buffer of 2 by G is rebuilt for each control point i, as q_i minus the
                // q_star of every vertex.
                q_hat = MLSDistort.computeHatPoints(q_hat, _current_points, q_star, i);
                for (int j = 0; j < q_hat.GetLength(1); j++)
                {
                    fv[0, j] = fv[0, j] + (q_hat[0, j] * mls_struct.A_affine[i,j]);
                    fv[1, j] = fv[1, j] + (q_hat[1, j] * mls_struct.A_affine[i, j]);
                }
            }
            return fv;
        }

        public static MLS_Struct preComputeMLSSimilar(double[,] _grid, double[,] _current_points)
        {
            return MLSDistort.preComputeMLSSimilar(_grid, _current_points, null);
        }
        /// <summary>
        /// Needs at least two control points; otherwise all fields stay null. Unlike the affine
        /// variant, no matrix is inverted: the coefficients are divided by the scalar mu = sum of w
        /// * |p_hat|^2 per vertex.
        /// </summary>
        public static MLS_Struct preComputeMLSSimilar(double[,] _grid, double[,] _current_points, int[][] _inflexible_regions)
        {
            double[,] _points = _current_points;

            MLS_Struct mls_struct = new MLS_Struct();
            if (_points.GetLength(1) >= 2)
            {
                double[,] weights = computeWeights(_points, _grid); //Step 1: compute weights
                try
                {
                    weights = setInflexibleRegions(weights, _inflexible_regions);
                }
                catch (Exception)
                {

                }

                double[,] p_star = computeCentroids(_points, weights); //Step 2: compute the pType centroid

                double[][,] p_hat = new double[_points.GetLength(1)][,];
                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    p_hat[i] = new double[2, _grid.GetLength(1)];
                }

                // v_holder accumulates mu. Example: p_hat (1, 0) and (-1, 0), each with weight 1,
                // give 2.
                double[,] v_holder = new double[1, p_star.GetLength(1)];
                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    for (int j = 0; j < _grid.GetLength(1); j++)
                    {
                        p_hat[i][0, j] = _points[0, i] - p_star[0, j];
                        p_hat[i][1, j] = _points[1, i] - p_star[1, j];
                    }
                    for (int j = 0; j < v_holder.GetLength(1); j++)
                    {
                        v_holder[0, j] += weights[i, j] * (p_hat[i][0, j] * p_hat[i][0, j] +  p_hat[i][1, j] * p_hat[i][1, j]);
                    }
                }

                Ai_MLS_Similar_Struct[] A_similar = new Ai_MLS_Similar_Struct[p_hat.Count()];

                

                // v_star0 is v - p_star; v_star1 is its perpendicular (y, -x), the same turn
                // applied to p_hat below.
                double[,] v_star0 = new double[2, _grid.GetLength(1)];
                double[,] v_star1 = new double[2, _grid.GetLength(1)];
                for (int i = 0; i < _grid.GetLength(1); i++)
                {
                    v_star0[0, i] = _grid[0, i] - p_star[0, i];
                    v_star0[1, i] = _grid[1, i] - p_star[1, i];

                    v_star1[0, i] = v_star0[1, i];
                    v_star1[1, i] = v_star0[0, i] * -1;
                }

                for (int i = 0; i < p_hat.GetLength(0); i++)
                {
                    // p_hat2 is p_hat turned the same way, giving the second row of each 2x2
                    // block.
                    double[,] p_hat1 = p_hat[i];
                    double[,] p_hat2 = new double[p_hat1.GetLength(0), p_hat1.GetLength(1)];
                    for (int j = 0; j < p_hat2.GetLength(1); j++)
                    {
                        p_hat2[0, j] = p_hat1[1, j];
                        p_hat2[1, j] = p_hat1[0, j] * -1;
                    }

                    A_similar[i].a = new double[1, _grid.GetLength(1)];
                    A_similar[i].b = new double[1, _grid.GetLength(1)];
                    A_similar[i].c = new double[1, _grid.GetLength(1)];
                    A_similar[i].d = new double[1, _grid.GetLength(1)];

                    // a, b, c and d are the dot products of (p_hat, p_hat turned) with (v_star0,
                    // v_star1), scaled by w / mu. They form a 2x2 matrix per control point and
                    // vertex.
                    for (int j = 0; j < p_hat1.GetLength(1); j++) //MatrixMultiply
                    {
                        A_similar[i].a[0,j] = weights[i,j] * ( p_hat1[0,j] * v_star0[0,j] + p_hat1[1,j] * v_star0[1,j]) / v_holder[0,j]; // a
                        A_similar[i].b[0, j] = weights[i, j] * ( p_hat1[0, j] * v_star1[0, j] + p_hat1[1, j] * v_star1[1, j]) / v_holder[0, j]; //b
                        A_similar[i].c[0, j] = weights[i, j] * ( p_hat2[0, j] * v_star0[0, j] + p_hat2[1, j] * v_star0[1, j]) / v_holder[0, j]; //c
                        A_similar[i].d[0, j] = weights[i, j] * ( p_hat2[0, j] * v_star1[0, j] + p_hat2[1, j] * v_star1[1, j]) / v_holder[0, j]; //d
                    }
                }
                mls_struct.A_similar = A_similar;
                mls_struct.p = _points;
                mls_struct.p_hat = p_hat;
                mls_struct.p_star = p_star;
                mls_struct.v = _grid;
                mls_struct.w = weights;
                mls_struct.q = new double[2, _points.GetLength(1)];

                mls_struct.q_star = new double[2, p_star.GetLength(1)];
                mls_struct.q_hat = new double[2, p_star.GetLength(1)];

                mls_struct.fv = new double[2, _grid.GetLength(1)];
                mls_struct.fv2 = new double[2, _grid.GetLength(1)]; //MLS_Rigid (temp holder)

                mls_struct.normof_fv2_ = new double[1, _grid.GetLength(1)]; //MLS_Rigid

            }
            return mls_struct;
        }
        /// <summary>
        /// Same flow and buffer rules as applyMLSAffine, except that each q_hat, taken as a row
        /// vector, is multiplied by the matrix [[a, b], [c, d]] instead of by a scalar.
        /// </summary>
        public static double[,] applyMLSSimilar(ref MLS_Struct mls_struct)
        {
            double[,] _current_points = mls_struct.q;
            if (_current_points.GetLength(1) != mls_struct.p.GetLength(1))
            {
                return mls_struct.v;
            }
            //compute, store q_star, return new v list
            double[,] q_star = MLSDistort.computeCentroids(ref mls_struct.q_star, _current_points, mls_struct.w);
            double[,] fv = mls_struct.fv;

            //transfer. possibility to replace this function at a later time
            for (int i = 0; i < fv.GetLength(0); i++)
            {
                for (int j = 0; j < fv.GetLength(1); j++)
                {
                    fv[i, j] = q_star[i, j];
                }
            }
            //end---------------

            double[,] q_hat = mls_struct.q_hat;
            for (int i = 0; i < _current_points.GetLength(1); i++)
            {
                q_hat = MLSDistort.computeHatPoints(q_hat, _current_points, q_star, i);
                for (int j = 0; j < q_hat.GetLength(1); j++)
                {
                    fv[0, j] = fv[0, j] + (q_hat[0, j] * mls_struct.A_similar[i].a[0, j] + q_hat[1, j] * mls_struct.A_similar[i].c[0, j]);
                    fv[1, j] = fv[1, j] + (q_hat[0, j] * mls_struct.A_similar[i].b[0, j] + q_hat[1, j] * mls_struct.A_similar[i].d[0, j]);
                }
            }
            return fv;
        }
        public static MLS_Struct preComputeMLSRigid(double[,] _grid, double[,] _current_points)
        {
            return MLSDistort.preComputeMLSRigid(_grid, _current_points, null);
        }
        /// <summary>
        /// Builds the same 2x2 blocks as the similarity variant but does not divide by mu.
        /// applyMLSRigid rescales each vertex's sum to a fixed length, so a positive factor shared
        /// by all terms at a vertex cancels.
        /// </summary>
        public static MLS_Struct preComputeMLSRigid(double[,] _grid, double[,] _current_points, int[][] _inflexible_regions)
        {
            double[,] _points = _current_points;

            MLS_Struct mls_struct = new MLS_Struct();
            if (_points.GetLength(1) >= 2)
            {
                double[,] weights = computeWeights(_points, _grid); //Step 1: compute weights
                try
                {
                    weights = setInflexibleRegions(weights, _inflexible_regions);
                }
                catch (Exception)
                {

                }

                double[,] p_star = computeCentroids(_points, weights); //Step 2: compute the pType centroid

                double[][,] p_hat = new double[_points.GetLength(1)][,];
                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    p_hat[i] = new double[2, _grid.GetLength(1)];
                }

                for (int i = 0; i < _points.GetLength(1); i++)
                {
                    for (int j = 0; j < _grid.GetLength(1); j++)
                    {
                        p_hat[i][0, j] = _points[0, i] - p_star[0, j];
                        p_hat[i][1, j] = _points[1, i] - p_star[1, j];
                    }
                }

                Ai_MLS_Similar_Struct[] A_rigid = new Ai_MLS_Similar_Struct[p_hat.Count()];

                double[,] v_PstarT = new double[2, _grid.GetLength(1)];
                double[,] v_Pstar = new double[2, _grid.GetLength(1)];
                double[,] v_Pstar90 = new double[2, _grid.GetLength(1)];

                // v_PstarT and v_Pstar both hold v - p_star; v_Pstar90 is its perpendicular (y,
                // -x).
                for (int i = 0; i < _grid.GetLength(1); i++)
                {
                    v_PstarT[0, i] = _grid[0, i] - p_star[0, i];
                    v_PstarT[1, i] = _grid[1, i] - p_star[1, i];

                    v_Pstar[0, i] = _grid[0, i] - p_star[0, i];
                    v_Pstar[1, i] = _grid[1, i] - p_star[1, i];

                    v_Pstar90[0, i] = v_PstarT[1, i];
                    v_Pstar90[1, i] = v_PstarT[0, i] * -1;
                }

                for (int i = 0; i < p_hat.GetLength(0); i++)
                {
                    double[,] p_hat1 = p_hat[i];
                    double[,] p_hat2 = new double[p_hat1.GetLength(0), p_hat1.GetLength(1)];
                    for (int j = 0; j < p_hat2.GetLength(1); j++)
                    {
                        p_hat2[0, j] = p_hat1[1, j];
                        p_hat2[1, j] = p_hat1[0, j] * -1;
                    }

                    A_rigid[i].a = new double[1, _grid.GetLength(1)];
                    A_rigid[i].b = new double[1, _grid.GetLength(1)];
                    A_rigid[i].c = new double[1, _grid.GetLength(1)];
                    A_rigid[i].d = new double[1, _grid.GetLength(1)];

                    for (int j = 0; j < p_hat1.GetLength(1); j++) //MatrixMultiply
                    {
                        A_rigid[i].a[0, j] = weights[i, j] * ( p_hat1[0, j] * v_PstarT[0, j] + p_hat1[1, j] * v_PstarT[1, j]); // a
                        A_rigid[i].b[0, j] = weights[i, j] * ( p_hat1[0, j] * v_Pstar90[0, j] + p_hat1[1, j] * v_Pstar90[1, j]); //b
                        A_rigid[i].c[0, j] = weights[i, j] * ( p_hat2[0, j] * v_PstarT[0, j] + p_hat2[1, j] * v_PstarT[1, j]); //c
                        A_rigid[i].d[0, j] = weights[i, j] * ( p_hat2[0, j] * v_Pstar90[0, j] + p_hat2[1, j] * v_Pstar90[1, j]); //d
                    }
                }

                // |v - p_star| per vertex, the length that applyMLSRigid scales its result to.
                // Example: an offset of (3, 4) gives 5.
                double[,] normof_v_Pstar = new double[1, v_Pstar.GetLength(1)];
                for (int i = 0; i < v_Pstar.GetLength(1); i++)
                {
                    normof_v_Pstar[0, i] = Math.Sqrt(v_Pstar[0, i] * v_Pstar[0, i] + v_Pstar[1, i] * v_Pstar[1, i]);
                }

                mls_struct.A_rigid = A_rigid;
                mls_struct.normof_v_Pstar = normof_v_Pstar;
                mls_struct.p = _points;

                mls_struct.p_hat = p_hat;
                mls_struct.p_star = p_star;
                mls_struct.v = _grid;
                mls_struct.w = weights;

                mls_struct.q = new double[2, _points.GetLength(1)];

                mls_struct.q_star = new double[2, p_star.GetLength(1)];
                mls_struct.q_hat = new double[2, p_star.GetLength(1)];

                mls_struct.fv = new double[2, _grid.GetLength(1)];
                mls_struct.fv2 = new double[2, _grid.GetLength(1)]; //MLS_Rigid (temp holder)

                mls_struct.normof_fv2_ = new double[1, _grid.GetLength(1)]; //MLS_Rigid

            }
            return mls_struct;
        }
        /// <summary>
        /// Sums q_hat times the 2x2 blocks into fv2, rescales each vertex's sum to length |v -
        /// p_star| and then adds q_star. The result is the struct's fv buffer, which is overwritten
        /// by each call.
        /// </summary>
        public static double[,] applyMLSRigid(ref MLS_Struct mls_struct)
        {
            double[,] _current_points = mls_struct.q;
            if (_current_points.GetLength(1) != mls_struct.p.GetLength(1))
            {
                return mls_struct.v;
            }
            // fv_q_star is the q_star buffer itself, because computeCentroids returns the array it
            // filled.
            double[,] fv_q_star = MLSDistort.computeCentroids(ref mls_struct.q_star, _current_points, mls_struct.w);

            
            //initialize fv2 fill all with zero
            for (int i = 0, il = mls_struct.fv2.GetLength(1) ; i < il; i++)
            {
                mls_struct.fv2[0,i] = 0;
                mls_struct.fv2[1, i] = 0;
            }
            double[,] fv_q_hat = mls_struct.fv2;
            double[,] q_hat = mls_struct.q_hat;
            for (int i = 0; i < _current_points.GetLength(1); i++)
            {
                q_hat = MLSDistort.computeHatPoints(q_hat, _current_points, mls_struct.q_star, i);
                for (int j = 0, jl = q_hat.GetLength(1); j < jl; j++ )
                {
                    fv_q_hat[0, j] = fv_q_hat[0,j] + (q_hat[0, j] * mls_struct.A_rigid[i].a[0, j] + q_hat[1, j] * mls_struct.A_rigid[i].c[0, j]);
                    fv_q_hat[1, j] = fv_q_hat[1, j] + (q_hat[0, j] * mls_struct.A_rigid[i].b[0, j] + q_hat[1, j] * mls_struct.A_rigid[i].d[0, j]);
                }               
            }
            double[,] normof_fv_q_hat = mls_struct.normof_fv2_;
            for (int i = 0, il = fv_q_hat.GetLength(1); i < il; i++ )
            {
                // The scale factor is the stored length divided by the length of the sum. Example:
                // a stored length of 5 and a sum of (0, 2) give 2.5, so the offset becomes (0, 5).
                normof_fv_q_hat[0, i] = mls_struct.normof_v_Pstar[0, i] / Math.Sqrt(fv_q_hat[0, i] * fv_q_hat[0, i] + fv_q_hat[1, i] * fv_q_hat[1, i]);
            }
            double[,] fv = mls_struct.fv;
            //transfer
            for (int i = 0, il = fv_q_hat.GetLength(1); i < il; i++)
            {
                fv[0, i] = fv_q_hat[0, i] * normof_fv_q_hat[0, i] + fv_q_star[0, i];
                fv[1, i] = fv_q_hat[1, i] * normof_fv_q_hat[0, i] + fv_q_star[1, i];
            }
            return fv;
        }

        /// <summary>
        /// Weight of control point i at vertex j is 1 / (d^4 + 1e-8), where d is their distance;
        /// distance_V holds d squared, and that is squared again. Example: point (0, 0) and vertex
        /// (1, 1) give distance_V 2 and a weight of about 0.25. The 1e-8 keeps the weight finite
        /// when a vertex sits on a control point; there it reaches 1e8 and that point dominates.
        /// </summary>
        private static double[,] computeWeights(double[,] _points, double[,] _grid)
        {
            double[,] weights = new double[_points.GetLength(1), _grid.GetLength(1)];

            for (int i = 0; i < _points.GetLength(1); i++ )
            {
                double[,] distance_V = new double[1, _grid.GetLength(1)];
                for (int j = 0; j < _grid.GetLength(1); j++ )
                {
                    distance_V[0, j] = (Math.Pow((_points[0, i] - _grid[0, j]), 2) + Math.Pow((_points[1, i] - _grid[1, j]), 2));
                }
                for (int j = 0; j < distance_V.GetLength(1); j++ )
                {
                    weights[i, j] = (1 / (Math.Pow(distance_V[0, j], 2) + 1E-8));
                }
            }
            return weights;
        }
        /// <summary>
        /// Weighted average of the control points for every vertex column: sum_i w[i, j] * point_i
        /// divided by sum_i w[i, j]. Example: points (0, 0) and (4, 0) with weights 3 and 1 at a
        /// vertex give (4 / 4, 0) = (1, 0).
        /// </summary>
        private static double[,] computeCentroids(double[,] _points, double[,] _weights)
        {
            int w_width = _weights.GetLength(1);
            double[,] centroids = new double[2, _weights.GetLength(1)];
            double[,] sum_wp = new double[2, _weights.GetLength(1)];

            for (int i = 0; i < _weights.GetLength(1); i++)
            {
                for (int j = 0; j < _points.GetLength(1); j++)
                {
                    sum_wp[0, i] += _points[0, j] * _weights[j, i];
                    sum_wp[1,i] += _points[1, j] * _weights[j, i];
                }
            }
            for (int i = 0; i < w_width; i++)
            {
                double sum_w = 0;
                for (int j = 0; j < _weights.GetLength(0); j++)
                {
                    sum_w += _weights[j,i];
                }
                centroids[0,i] = sum_wp[0,i] / sum_w;
                centroids[1,i] = sum_wp[1,i] / sum_w;
            }
            return centroids;
        }
        /// <summary>
        /// Same computation, but it writes into the caller's 2 by G array instead of allocating,
        /// and returns that same array.
        /// </summary>
        private static double[,] computeCentroids(ref double[,] _p_star, double[,] _points, double[,] _weights)
        {
            int w_width = _weights.GetLength(1);
            double[,] sum_wp = new double[2, _weights.GetLength(1)];

            for (int i = 0; i < _weights.GetLength(1); i++)
            {
                for (int j = 0; j < _points.GetLength(1); j++)
                {
                    sum_wp[0, i] += _points[0, j] * _weights[j, i];
                    sum_wp[1, i] += _points[1, j] * _weights[j, i];
                }
            }
            for (int i = 0; i < w_width; i++)
            {
                double sum_w = 0;
                for (int j = 0; j < _weights.GetLength(0); j++)
                {
                    sum_w += _weights[j, i];
                }
                _p_star[0, i] = sum_wp[0, i] / sum_w;
                _p_star[1, i] = sum_wp[1, i] / sum_w;
            }
            return _p_star;
        }
        /// <summary>
        /// Overwrites q_hat in place with column q_col_index of q minus each vertex's centroid, and
        /// returns the same array.
        /// </summary>
        private static double[,] computeHatPoints(double[,] q_hat, double[,] q, double[,] q_star, int q_col_index)
        {
            double a = q[0, q_col_index];
            double b = q[1, q_col_index];

            for (int i = 0; i < q_star.GetLength(1); i++)
            {
                q_hat[0, i] = a - q_star[0, i];
                q_hat[1, i] = b - q_star[1, i];
            }

            return q_hat;
        }

        /// <summary>
        /// Each region is an array of vertex column indices. For every control point row, each
        /// member's weight becomes the mean of the original weights over the region, so all
        /// vertices in a region get identical weights and hence identical centroids. Example:
        /// weights 0.2 and 0.6 at columns 3 and 5 of region {3, 5} both become (0.2 + 0.6) / 2 =
        /// 0.4. The method works on a copy and leaves the input unchanged.
        /// </summary>
        private static double[,] setInflexibleRegions(double[,] _weights, int[][] _regions)
        {
            int _row = _weights.GetLength(0);
            int _col = _weights.GetLength(1);

            double[,] _out = new double[_row, _col];

            // Copying first lets columns outside every region keep their weights.
            for (int i = 0; i < _row; i++)
            {
                for (int j = 0; j < _col; j++)
                {
                    _out[i, j] = _weights[i, j];
                }
            }

            // The j loop runs its body once per region member with identical work; each pass
            // starts again from the original weights, so it gives the same averages.
            for (int i = 0; i < _regions.GetLength(0); i++)
            {
                for (int j = 0; j < _regions[i].GetLength(0); j++)
                {
                    int _length = _regions[i].GetLength(0);
                    for (int k = 0; k < _row; k++)
                    {
                        for (int m = 0; m < _length; m++)
                        {
                            // Because every sum reads only _weights, a column listed in two
                            // regions ends with the average from the later region, not a blend of
                            // both.
                            _out[k, _regions[i][m]] = _weights[k, _regions[i][m]];
                            for (int n = 0; n < _length; n++)
                            {
                                if (m != n)
                                {
                                    // All terms come from the untouched _weights.
                                    _out[k, _regions[i][m]] += _weights[k, _regions[i][n]];
                                }
                            }
                            _out[k, _regions[i][m]] = _out[k, _regions[i][m]] / _length;
                        }
                    }
                }
            }

            return _out;
        }
    }

    /// <summary>
    /// Coefficients of one control point for the similarity and rigid variants. a, b, c and d are 1
    /// by G rows, so at vertex j they form the 2x2 matrix [[a, b], [c, d]] that q_hat multiplies as
    /// a row vector.
    /// </summary>
    public struct Ai_MLS_Similar_Struct
    {
        public double[,] a, b, c, d;
    }
    /// <summary>
    /// State carried from a precompute call to repeated apply calls: the inputs p, v and w, the
    /// precomputed coefficients, and reusable buffers q_star, q_hat, fv, fv2 and normof_fv2_. Only
    /// the fields of the variant that built it are set.
    /// </summary>
    public struct MLS_Struct
    {
        public double[,] p, q, v, fv, fv2, w, p_star, q_star, M1, a, b, d, q_hat, F1, A_affine, normof_v_Pstar, normof_fv2_;
        public Ai_MLS_Similar_Struct[] A_similar;
        public Ai_MLS_Similar_Struct[] A_rigid;
        /// <summary>
        /// p_hat[i] is 2 by G: control point i relative to the p_star of each vertex.
        /// </summary>
        public double[][,] p_hat;
        public double[,] Ia, Ib, Ic, Id, FA;
        public double[] Ma, Mb, Mc, Md;
    }
}
