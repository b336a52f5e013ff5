namespace PhotoDistorter
{
    /// <summary>
    /// A 2-D point or vector. A class, so a point in a list can be changed in place.
    /// </summary>
    public class VecF2D
    {
        public float X;
        public float Y;

        public VecF2D()
        {
        }

        public VecF2D(float _x, float _y)
        {
            X = _x;
            Y = _y;
        }

        public void setXY(float _x, float _y)
        {
            X = _x;
            Y = _y;
        }

        public void setPoint(VecF2D _other)
        {
            X = _other.X;
            Y = _other.Y;
        }

        public VecF2D clone()
        {
            return new VecF2D(X, Y);
        }

        public static VecF2D operator -(VecF2D a, VecF2D b)
        {
            return new VecF2D(a.X - b.X, a.Y - b.Y);
        }

        public static VecF2D operator /(VecF2D a, float f)
        {
            return new VecF2D(a.X / f, a.Y / f);
        }
    }
}
