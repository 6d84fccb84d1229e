/*
 * Lists peripheral vendors as fixed int values; Unknown, zero, is the default.
 */
namespace Peripheral_FX {
	public enum Vendor : int {
		Unknown = 0,
		Corsair = 1,
		Logitech = 2,
		Razer = 3,
	}
}
