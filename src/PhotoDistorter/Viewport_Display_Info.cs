/*
 * Bundles the viewport size, camera position and zoom factor as one value type.
 */
namespace PhotoDistorter
{
    public struct Viewport_Display_Info
    {
        public VecF2D viewport_size;
        public VecF2D camera_position;
        public float zoom_factor;
    }
}
