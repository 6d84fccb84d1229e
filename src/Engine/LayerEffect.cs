/*
 * Lists layer effect kinds as fixed int values; Unknown, zero, is the default.
 */
namespace Peripheral_FX.Engine {
	public enum LayerEffect : int {
		Unknown = 0,
		Fill = 1,
		Spectrograph = 2,
		Beat = 3,
		RandomLights = 4,
		CPUUsageBar = 5,
		GPUUsageBar = 6,
		Reactive = 7,
	}
}
