using System.Diagnostics;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// One clock shared by every animation, so layers and devices with the same duration stay in
    /// step.
    /// </summary>
    public static class Sync
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Where the shared clock is in a cycle of the given length, from 0 up to 1. For example,
        /// 2500 ms into a 1000 ms cycle gives 0.5. A zero duration gives NaN.
        /// </summary>
        public static double AnimationPercent(double duration)
        {
            return (Clock.Elapsed.TotalMilliseconds % duration) / duration;
        }
    }
}
