/*
 * Lists a lighting layer's color modes as fixed int values; Unknown, zero, is the default.
 */
using System;

namespace Peripheral_FX.Engine {
	public enum LayerColor : int {
		Unknown = 0,
		Solid = 1,
		Breathe = 2,
		Cycle = 3,
		Gradient = 4,
		Rainbow = 5,
		Spiral = 6,
		CPUUsage = 7,
		GPUUsage = 8,
		WindowsAccent = 9,
		Random = 10,
		Swipe = 11,
	}
}
