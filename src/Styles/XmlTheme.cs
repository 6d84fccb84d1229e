using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peripheral_FX.Styles
{
    /// <summary>
    /// A theme file: a "Theme" root holding one element per colour, written as
    /// &lt;Color Key="Window.Text"&gt;#FFF4F4F5&lt;/Color&gt;.
    /// </summary>
    [XmlRoot("Theme")]
    public class XmlTheme
    {
        [XmlElement("Color")]
        public List<ThemeColor> Color { get; set; } = new List<ThemeColor>();

        /// <summary>
        /// One colour: Key names the control part ("Button.Background"), Value is "#AARRGGBB".
        /// </summary>
        public class ThemeColor
        {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlText]
            public string Value { get; set; }
        }
    }
}
