using System.Linq;
using Peripheral_FX.DeviceManager.XmlClasses;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// The bounds of a layout key, taken from its geometry points. Bounds are in logical units
    /// until GetPhysicalCenter gives the scale, and in physical units after it. Top is the larger
    /// Y and Bottom the smaller one.
    /// </summary>
    public class KeySquare
    {
        private readonly double LogicalLeft, LogicalRight, LogicalTop, LogicalBottom;
        private double HorizontalMultiplier = 1, VerticalMultiplier = 1;

        public double Left { get { return LogicalLeft * HorizontalMultiplier; } }
        public double Right { get { return LogicalRight * HorizontalMultiplier; } }
        public double Top { get { return LogicalTop * VerticalMultiplier; } }
        public double Bottom { get { return LogicalBottom * VerticalMultiplier; } }

        public KeySquare(CorsairDevice.LayoutKey key)
        {
            LogicalLeft = key.geometry.Min(p => p.x);
            LogicalRight = key.geometry.Max(p => p.x);
            LogicalBottom = key.geometry.Min(p => p.y);
            LogicalTop = key.geometry.Max(p => p.y);
        }

        /// <summary>
        /// Scales the square by the physical-per-logical multipliers and returns its centre in
        /// physical units. For example, a key from 10 to 30 with a multiplier of 0.5 is centred
        /// at 10.
        /// </summary>
        public Coordinate GetPhysicalCenter(double horizontalMultiplier, double verticalMultiplier)
        {
            HorizontalMultiplier = horizontalMultiplier;
            VerticalMultiplier = verticalMultiplier;
            return new Coordinate() { X = (Left + Right) / 2, Y = (Top + Bottom) / 2 };
        }

        public class Coordinate
        {
            public double X { get; set; }
            public double Y { get; set; }
        }
    }
}
