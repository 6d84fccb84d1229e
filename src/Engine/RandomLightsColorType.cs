/*
 * Separates Defined colors from Random ones; Unknown, zero, is the default value.
 */
namespace Peripheral_FX.Engine {
	public enum RandomLightsColorType : int {
		Unknown = 0,
		Defined = 1,
		Random = 2,
	}
}
