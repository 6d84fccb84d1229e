/*
 * Checks Renderer.Blend's two blend modes and a fade key's time-based alpha; the eight-argument
 * Pixel takes x, y, alpha, red, green, blue, key id and name.
 */
using System.Threading;
using Peripheral_FX.Engine;
using Xunit;

namespace PeripheralFX.Tests
{
    public class BlendTests
    {
        [Fact]
        public void AddPutsTheFirstPixelOverTheSecond()
        {
            Pixel half = new Pixel(1, 2, 128, 255, 0, 0, 7, "Q");
            Pixel blue = new Pixel(1, 2, 255, 0, 0, 255, 7, "Q");

            // Add draws the first pixel over the second: half-alpha red over blue gives red 255 ×
            // 128 / 255 = 128 and blue 255 × 127 / 255 = 127, with the first pixel's key id.
            Pixel overHalf = Renderer.Blend.Add(half, blue);
            Pixel overOpaque = Renderer.Blend.Add(blue, half);

            Assert.Equal(new byte[] { 255, 128, 0, 127 }, new[] { overHalf.Color.Alpha, overHalf.Color.Red, overHalf.Color.Green, overHalf.Color.Blue });
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { overOpaque.Color.Alpha, overOpaque.Color.Red, overOpaque.Color.Green, overOpaque.Color.Blue });
            Assert.Equal(7, overHalf.KeyID);
        }

        [Fact]
        public void MultiplyLeansToTheSecondPixelAsTheFirstTurnsTransparent()
        {
            Pixel clear = new Pixel(0, 0, 0, 255, 255, 255, 1, "A");
            Pixel red = new Pixel(0, 0, 255, 255, 0, 0, 1, "A");

            // A fully transparent first pixel leaves the second pixel's colour unchanged.
            Pixel result = Renderer.Blend.Multiply(clear, red);

            Assert.Equal(new byte[] { 255, 255, 0, 0 }, new[] { result.Color.Alpha, result.Color.Red, result.Color.Green, result.Color.Blue });
        }

        [Fact]
        public void FadeKeyLosesItsAlphaOverItsFadeTime()
        {
            Renderer.FadeKey key = new Renderer.FadeKey() { Key = 3, FadeTime = 200, NewSet = true };
            Assert.False(key.AnimationFinished);
            Assert.InRange(key.Alpha(200), 150, 200);

            // 250 ms outlasts the 200 ms fade, after which the alpha is 0.
            Thread.Sleep(250);

            Assert.True(key.AnimationFinished);
            Assert.Equal(0, key.Alpha(200));
        }
    }
}
