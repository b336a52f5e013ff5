/*
 * Named integer codes for distortion modes, from 0 for none up to 5; instances hold no state.
 */
namespace PhotoDistorter
{
    class DistortMode
    {
        public const int no_distortion = 0;
        public const int beier_neely = 1;
        public const int mls_affine = 2;
        public const int mls_similar = 3;
        public const int mls_rigid = 4;
        public const int energy_minimization = 5;

        public DistortMode()
        {

        }
    }
}
