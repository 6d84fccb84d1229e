using System.Xml.Serialization;

namespace Peripheral_FX.DeviceManager.XmlClasses
{
    /// <summary>
    /// A device definition file (Devices\Corsair\*.xml): the device's name and kind, its logical
    /// (drawing) and physical sizes, the layout of its keys and, for mice, the views drawn instead.
    /// </summary>
    [XmlRoot("Device")]
    public class CorsairDevice
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public DeviceType Type { get; set; }
        public Size logical { get; set; }
        public Size physical { get; set; }
        [XmlElement("layout")] public Layout[] layout { get; set; }
        [XmlElement("view")] public View[] view { get; set; }

        public class Size
        {
            [XmlAttribute] public int width { get; set; }
            [XmlAttribute] public int height { get; set; }
        }

        public class Point
        {
            [XmlAttribute] public double x { get; set; }
            [XmlAttribute] public double y { get; set; }
            [XmlAttribute] public string type { get; set; }
        }

        public class Layout
        {
            [XmlAttribute] public string image { get; set; }
            [XmlElement("key")] public LayoutKey[] key { get; set; }
        }

        /// <summary>
        /// A key of the layout: id is its Keys value, name its Keys name, geometry the corners of
        /// its outline in logical units.
        /// </summary>
        public class LayoutKey
        {
            [XmlAttribute] public int id { get; set; }
            [XmlAttribute] public string name { get; set; }
            [XmlElement("geometry")] public Point[] geometry { get; set; } = new Point[0];
        }

        public class View
        {
            [XmlAttribute] public string image { get; set; }
            [XmlElement("key")] public ViewKey[] key { get; set; }
        }

        public class ViewKey
        {
            [XmlAttribute] public string name { get; set; }
            public ViewGeometry geometry { get; set; }
        }

        /// <summary>
        /// The outline of a key on a view: plain points, "multi" (points whose type "new" starts a
        /// figure and "end" closes it) or "path" (path mini-language strings).
        /// </summary>
        public class ViewGeometry
        {
            [XmlAttribute] public string type { get; set; }
            [XmlElement("point")] public Point[] point { get; set; }
            [XmlElement("path")] public string[] path { get; set; }
        }
    }
}
