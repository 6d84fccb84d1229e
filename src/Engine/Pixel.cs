/*
 * Represents one device light as a position, a key id, a name, bounds and a colour, with the
 * nested LColor holding the ARGB colour. Every Pixel constructor first runs the four-argument one,
 * which sets the bounds to the point and the colour to transparent black. The other constructors
 * then overwrite the bounds, the colour or both. LColor converts to and from the WPF Color and
 * parses hex strings.
 */
using System;
using System.Globalization;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// One light of a device: its physical position and bounds, the key it belongs to (KeyID -1
    /// when none) and its colour.
    /// </summary>
    public class Pixel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public int KeyID { get; set; }
        public string Name { get; set; }
        public LColor Color { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }

        /// <summary>
        /// A transparent pixel whose bounds are the point itself.
        /// </summary>
        public Pixel(double x, double y, int keyId, string name)
        {
            X = x;
            Y = y;
            KeyID = keyId;
            Name = name;
            Left = Right = x;
            Top = Bottom = y;
            Color = new LColor(0, 0, 0, 0);
        }

        public Pixel(double x, double y, int keyId, string name, KeySquare square) : this(x, y, keyId, name)
        {
            // KeySquare bounds are in physical units only after GetPhysicalCenter has run on that
            // square; before that they are logical. X and Y are taken as passed, so the caller
            // must keep the two in the same units.
            Left = square.Left;
            Right = square.Right;
            Top = square.Top;
            Bottom = square.Bottom;
        }

        public Pixel(double x, double y, byte alpha, byte red, byte green, byte blue, int keyId, string name) : this(x, y, keyId, name)
        {
            // Replaces the transparent colour set by the chained constructor.
            Color = new LColor(alpha, red, green, blue);
        }

        /// <summary>
        /// A copy of the pixel, bounds included, with another colour.
        /// </summary>
        public Pixel(Pixel pixel, LColor color) : this(pixel.X, pixel.Y, pixel.KeyID, pixel.Name)
        {
            // The chained constructor reset the bounds to the point, so the source bounds are
            // copied back here.
            Left = pixel.Left;
            Right = pixel.Right;
            Top = pixel.Top;
            Bottom = pixel.Bottom;
            Color = color;
        }

        public class LColor
        {
            public byte Alpha { get; set; }
            public byte Red { get; set; }
            public byte Green { get; set; }
            public byte Blue { get; set; }

            public LColor(byte alpha, byte red, byte green, byte blue)
            {
                Alpha = alpha;
                Red = red;
                Green = green;
                Blue = blue;
            }

            /// <summary>
            /// Reads "#AARRGGBB", or "#RRGGBB" as opaque.
            /// </summary>
            public LColor(string color)
            {
                string hex = color.TrimStart('#');
                // Parsing comes before the length check, so text that is not hex fails here with
                // the parser's own FormatException, and more than eight digits overflow uint.
                uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Six digits get an opaque alpha: "#FF8000" parses to 0x00FF8000 and becomes
                // 0xFFFF8000.
                if (hex.Length == 6)
                    value |= 0xFF000000;
                else if (hex.Length != 8)
                    throw new FormatException("Not a #AARRGGBB colour: " + color);
                // Each byte cast keeps the low eight bits after the shift, so 0x80FF4010 gives
                // Alpha 0x80, Red 0xFF, Green 0x40 and Blue 0x10.
                Alpha = (byte)(value >> 24);
                Red = (byte)(value >> 16);
                Green = (byte)(value >> 8);
                Blue = (byte)value;
            }

            public LColor(System.Windows.Media.Color color) : this(color.A, color.R, color.G, color.B)
            {
            }

            /// <summary>
            /// The same colour with its alpha scaled, e.g. 200 by 0.5 gives 100.
            /// </summary>
            public LColor AlphaMod(double factor)
            {
                // The byte cast truncates, so an alpha of 255 scaled by 0.5 gives 127, not 128.
                return new LColor((byte)(Alpha * factor), Red, Green, Blue);
            }

            /// <summary>
            /// Lets an LColor be used wherever a WPF Color is expected, with no explicit
            /// conversion.
            /// </summary>
            public static implicit operator System.Windows.Media.Color(LColor color)
            {
                return System.Windows.Media.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
            }
        }
    }
}
