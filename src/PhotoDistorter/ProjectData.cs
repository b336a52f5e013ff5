/*
 * Project settings shaped for XmlSerializer: smoothing factor, grid visibility, zoom, camera
 * position, iteration count and per-layer data, with defaults set in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PhotoDistorter
{
    [XmlRoot("ProjectData")]
    public class ProjectData
    {
        public int spline_smooth_faktor;
        public Boolean show_grid;
        public float zoom_factor;
        public VecF2D camera_position;

        /// <summary>
        /// An untyped list; XML reads and writes go through ImageTexturesData, where the entries
        /// have a known element type.
        /// </summary>
        public ArrayList imagelayers_data;
        public int beier_neely_iterations;
        public ProjectData()
        {
            imagelayers_data = new ArrayList();
            this.spline_smooth_faktor = 1;
            this.show_grid = false;
            this.zoom_factor = 1.0f;
            this.camera_position = new VecF2D(0.0f, 0.0f);
            this.beier_neely_iterations = 0;
        }

        [XmlElement("image_layers_data_")]
        public ImageLayerData[] ImageTexturesData
        {
            get
            {
                // Copies into a new array, so callers never hold the list itself; an entry of
                // another type makes CopyTo throw.
                var temp = new ImageLayerData[imagelayers_data.Count];
                imagelayers_data.CopyTo(temp);
                return temp;
            }
            set
            {
                // Null is ignored; otherwise the array's contents replace the list.
                if (value == null) return;
                imagelayers_data.Clear();
                foreach (var item in value)
                    imagelayers_data.Add(item);
            }
        }



    }
}
