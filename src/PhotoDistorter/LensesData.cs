using System.Collections;
using System.Xml.Serialization;

namespace PhotoDistorter
{
    /// <summary>
    /// The lens list that MainForm keeps in Data\lenses.XML.
    /// </summary>
    public class LensesData
    {
        [XmlArrayItem(typeof(Lens))]
        public ArrayList lenses = new ArrayList();
    }
}
