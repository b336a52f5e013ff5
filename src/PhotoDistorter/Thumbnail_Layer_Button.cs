/*
 * Pairs an ImageLayer with the Windows Forms Button linked to it.
 */
using System.Windows.Forms;

namespace PhotoDistorter
{
    public struct Thumbnail_Layer_Button
    {
        public ImageLayer image_texture;
        public Button button;
    }
}
