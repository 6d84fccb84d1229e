/*
 * Runs each colour animation in Animations.Generic on a fresh four-pixel layer and compares the
 * returned frame as #AARRGGBB strings. The expectations rely on the frame keeping the layer's
 * pixel order, so positions 0 to 2 are keys A, B and C and position 3 is the keyless pixel.
 * Durations of a billion ms hold the time-driven animations in one phase.
 */
using System.Collections.Generic;
using System.Linq;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;
using Xunit;
using Layer = Peripheral_FX.Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer;

namespace PeripheralFX.Tests
{
    /// <summary>
    /// The colour animations over a row of three keys (ids 0, 1, 2 at x 0, 50, 100) and a
    /// placeholder pixel with no key, on a device 100 wide and 40 high.
    /// </summary>
    public class AnimationTests
    {
        /// <summary>
        /// The keys span the full 100 width, which sets the gradient steps checked below.
        /// </summary>
        private static readonly CorsairDevice Device = new CorsairDevice()
        {
            physical = new CorsairDevice.Size() { width = 100, height = 40 },
            logical = new CorsairDevice.Size() { width = 100, height = 40 }
        };

        /// <summary>
        /// Selected keys are key ids, not list positions; the keyless pixel (id -1) is in no
        /// selection these tests make.
        /// </summary>
        private static Layer NewLayer(params int[] selected)
        {
            Layer layer = new Layer()
            {
                Pixels = new List<Pixel>()
                {
                    new Pixel(0, 20, 0, "A"),
                    new Pixel(50, 20, 1, "B"),
                    new Pixel(100, 20, 2, "C"),
                    new Pixel(0, 0, -1, "none")
                }
            };
            layer.Effect.SelectedKeys = selected;
            return layer;
        }

        /// <summary>
        /// Uses the same #AARRGGBB form as the layer's colour strings; alpha 255, red 16, green 32,
        /// blue 48 gives #FF102030.
        /// </summary>
        private static string Argb(Pixel pixel)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", pixel.Color.Alpha, pixel.Color.Red, pixel.Color.Green, pixel.Color.Blue);
        }

        [Fact]
        public void SolidLightsOnlyTheSelectedKeys()
        {
            Layer layer = NewLayer(0, 2);
            layer.Color.Color = "#FF102030";

            List<Pixel> frame = Animations.Generic.Solid(ref layer, Device);

            // The unselected key 1 and the keyless pixel come out fully transparent.
            Assert.Equal(new[] { "#FF102030", "#00000000", "#FF102030", "#00000000" }, frame.Select(Argb));
        }

        [Fact]
        public void MissingColoursBlankTheLayer()
        {
            Layer layer = NewLayer(0, 1, 2);
            layer.Color.Color = null;
            layer.Color.BColor1 = null;

            Assert.All(Animations.Generic.Solid(ref layer, Device), p => Assert.Equal(0, p.Color.Alpha));
            Assert.All(Animations.Generic.Breathe(ref layer, Device), p => Assert.Equal(0, p.Color.Alpha));
        }

        [Theory]
        [InlineData("Right", "#FF000000", "#FF7F7F7F", "#FFFFFFFF")]
        [InlineData("Left", "#FFFFFFFF", "#FF7F7F7F", "#FF000000")]
        public void GradientRunsAlongTheDirection(string direction, string first, string middle, string last)
        {
            Layer layer = NewLayer(0, 1, 2);
            layer.Color.Color = "#FF000000";
            layer.Color.Color2 = "#FFFFFFFF";
            layer.Color.Direction = direction;

            // Right runs from Color at x 0 to Color2 at x 100 and Left reverses it; the key at x
            // 50 gets 255 × 50 / 100 = 127.5, shown as 7F.
            List<Pixel> frame = Animations.Generic.Gradient(ref layer, Device);

            Assert.Equal(new[] { first, middle, last }, frame.Take(3).Select(Argb));
        }

        [Fact]
        public void GradientOverTheSelectionSpansOnlyTheSelectedKeys()
        {
            Layer layer = NewLayer(0, 1);
            layer.Color.Color = "#FF000000";
            layer.Color.Color2 = "#FFFFFFFF";
            layer.Color.Center = "Selection";

            // The gradient's ends move to the selected keys: A at x 0 takes the first colour and B
            // at x 50 the second.
            List<Pixel> frame = Animations.Generic.Gradient(ref layer, Device);

            Assert.Equal(new[] { "#FF000000", "#FFFFFFFF", "#00000000" }, frame.Take(3).Select(Argb));
        }

        [Fact]
        public void BreatheHoldsFadesAndHoldsTheSecondColour()
        {
            // The shared clock has run far less than a billion ms, so the phase is known.
            Layer layer = NewLayer(0);
            layer.Color.BColor1 = "#FF000000";
            layer.Color.BColor2 = "#FFFFFFFF";
            // The phases run BDuration1, BDurationT, BDuration2. A billion-ms phase with
            // zero-length phases before it holds the clock inside it, and over a billion-ms fade
            // no channel has moved off the first colour yet.
            layer.Color.BDuration1 = 1000000000;
            Assert.Equal("#FF000000", Argb(Animations.Generic.Breathe(ref layer, Device)[0]));

            layer.Color.BDuration1 = 0;
            layer.Color.BDurationT = 1000000000;
            Assert.Equal("#FF000000", Argb(Animations.Generic.Breathe(ref layer, Device)[0]));

            layer.Color.BDurationT = 0;
            layer.Color.BDuration2 = 1000000000;
            Assert.Equal("#FFFFFFFF", Argb(Animations.Generic.Breathe(ref layer, Device)[0]));
        }

        [Fact]
        public void SwipeShowsTheFirstColourWhileItWaits()
        {
            Layer layer = NewLayer(0, 1);
            layer.Color.Type = LayerColor.Swipe;
            layer.Color.SDelay = 1000000000;

            // The expectation reads SColor1 back from the layer, so it holds for any default
            // written as uppercase #AARRGGBB.
            List<Pixel> frame = Animations.Generic.Swipe(ref layer, Device);

            Assert.Equal(new[] { layer.Color.SColor1, layer.Color.SColor1, "#00000000" }, frame.Take(3).Select(Argb));
        }

        [Fact]
        public void HueAnimationsBlankTheLayerUnder100Ms()
        {
            Layer layer = NewLayer(0, 1, 2);
            layer.Color.Duration = 99;

            // 99 ms is just under the 100 ms these hue animations need before they draw anything.
            Assert.All(Animations.Generic.Rainbow(ref layer, Device), p => Assert.Equal(0, p.Color.Alpha));
            Assert.All(Animations.Generic.SpectrumCycle(ref layer, Device), p => Assert.Equal(0, p.Color.Alpha));
            Assert.All(Animations.Generic.Spiral(ref layer, Device), p => Assert.Equal(0, p.Color.Alpha));
        }

        [Fact]
        public void RainbowSpreadsTheHueAcrossTheDeviceAtTheLayerOpacity()
        {
            Layer layer = NewLayer(0, 1, 2);
            layer.Color.Opacity = 128;

            List<Pixel> frame = Animations.Generic.Rainbow(ref layer, Device);

            // Opacity becomes each key's alpha, and the hue varies with x across the device.
            Assert.All(frame.Take(3), p => Assert.Equal(128, p.Color.Alpha));
            Assert.NotEqual(Argb(frame[0]), Argb(frame[1]));
        }

        [Fact]
        public void SpiralPutsAnUnknownCentreBackOnTheDevice()
        {
            Layer layer = NewLayer(0, 2);
            layer.Color.Center = "Nowhere";

            List<Pixel> frame = Animations.Generic.Spiral(ref layer, Device);

            // The ref parameter lets Spiral write the corrected centre back to the caller's layer.
            Assert.Equal("Device", layer.Color.Center);
            Assert.NotEqual(Argb(frame[0]), Argb(frame[2]));
        }

        [Fact]
        public void AudioKeysFadeTheSelectedKeysAndBlankTheRest()
        {
            Layer layer = NewLayer(0, 1);
            layer.Color.Color = "#FFFFFFFF";
            List<Renderer.FadeKey> spectroKeys = new List<Renderer.FadeKey>()
            {
                new Renderer.FadeKey() { Key = 0, FadeTime = 1000000, NewSet = true }
            };

            // With a fade list, only listed keys light: key 0, just set with a million-ms fade, is
            // near full alpha, while selected key 1, not listed, is blank.
            List<Pixel> frame = Animations.Generic.Solid(ref layer, Device, spectroKeys);

            Assert.InRange(frame[0].Color.Alpha, 250, 255);
            Assert.Equal(0, frame[1].Color.Alpha);
        }
    }
}
