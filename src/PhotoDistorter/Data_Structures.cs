using System.Drawing;
using OpenTK.Graphics.OpenGL;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace PhotoDistorter
{
	public class Lens
	{
		[XmlAttribute("lens2")]
		public float lens2;
		[XmlAttribute("lens3")]
		public float lens3;
		[XmlAttribute("lens4")]
		public float lens4;
		[XmlAttribute("name")]
		public string name;
		public Lens()
		{
			lens2 = 0.0f;
			lens3 = 0.0f;
			lens4 = 0.0f;
			name = "no lens";
		}
		public Lens(float _lens2, float _lens3, float _lens4, string _name)
		{
			lens2 = _lens2;
			lens3 = _lens3;
			lens4 = _lens4;
			name = _name;
		}
		/// <summary>
		/// The copy keeps the same name string; the float fields are copied by value.
		/// </summary>
		public Lens clone()
		{
			return new Lens(this.lens2, this.lens3, this.lens4, name);
		}
	}
	public class ImageLayerData
	{
		// distorts the image
		public const int distort_not = 0; //speicherung als umgerechnetes mesh, in einigen texteditoren nicht lesbar. sehr platzintensiv.
		public const int distort_beier_neely = 1; //speicherung der daten für beier neely deformation
		public const int distort_mls_affine = 2;
		public const int distort_mls_similar = 3;
		public const int distort_mls_rigid = 4;

		public BeierNeelyDeform.Beier_Neely_Parameter_Struct beier_neely_parameter; // beier neely deform parameters
		/// <summary>
		/// Holds one of the distort_ constants declared above.
		/// </summary>
		public int distort_mode; // beier neely  = 1;  mls a = 2; mls s = 3; mls r = 4;
		public string image_load_path; // absolute path of image to load
		public Lens lens; // lens correction
		public float alpha; // alpha factor for image
		public int invert; // invert the image
		/// <summary>
		/// Per the field comment, values must be above 0.5.
		/// </summary>
		public float edges; // image edging width, must be bigger than 0.5f
		public System.Collections.ArrayList points_origin; // points before folding
		/// <summary>
		/// points_current lies between origin and destination during the animated fold and is what
		/// the GUI shows.
		/// </summary>
		public System.Collections.ArrayList points_current; // This Points are for the GUI, because Folding is animated
		public System.Collections.ArrayList points_destination; // points after folding
		public System.Collections.ArrayList points_in_raster; // speichert wie viele gitterpunkte pro zeile und spalte sind
		// 1.) for displaying the image at its given size:
		public VecF2D texture_translation;
		// 2.) for displaying the image at grid dimension resolution:
		public Point grid_dim;
		/// <summary>
		/// All point lists start empty rather than null, so callers can add points right after
		/// construction.
		/// </summary>
		public ImageLayerData()
		{
			points_origin = new System.Collections.ArrayList();
			points_current = new System.Collections.ArrayList();
			points_destination = new System.Collections.ArrayList();
			points_in_raster = new System.Collections.ArrayList();

			texture_translation = new VecF2D();
			beier_neely_parameter = new BeierNeelyDeform.Beier_Neely_Parameter_Struct();
		}
	}
}
