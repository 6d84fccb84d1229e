/*
 * Lists peripheral kinds as fixed int values; Unknown, zero, is the default.
 */
namespace Peripheral_FX {
	public enum DeviceType : int {
		Unknown = 0,
		Keyboard = 1,
		Mouse = 2,
		Headset = 3,
		HeadsetStand = 4,
		Mousepad = 5,
		Fan = 6,
		Strip = 7,
	}
}
