/*
 * Renders a layer on which keys light up one at a time at random and fade through their own
 * colors. A list of animation states, one per layer pixel, is built on the first call and kept
 * across calls. Each call counts frames; once the layer's frame interval is reached, it makes up
 * to ten random picks for a key whose animation has finished and gives that key a start and end
 * color, either fixed or chosen per channel between bounds. It then returns one pixel per layer
 * pixel: selected keys take their key's current color, and all others are transparent black.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peripheral_FX.Engine
{
    public class RandomLights
    {
        /// <summary>
        /// Built once from the pixels of the first layer rendered, in the same order, and never
        /// rebuilt.
        /// </summary>
        List<Renderer.RandomLightsKey> Keys;
        /// <summary>
        /// Counts calls since the last trigger point.
        /// </summary>
        private int FrameCount;

        public List<Pixel> Render(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer)
        {
            // INIT if necessary.
            if (Keys == null)
            {
                Keys = new List<Renderer.RandomLightsKey>();
                foreach (Pixel pixel in layer.Pixels)
                {
                    Keys.Add(
                        new Renderer.RandomLightsKey()
                        {
                            Key = pixel.KeyID,
                            NewSet = true,
                            FadeTime = 200,
                            SolidTime = 0,
                            StartColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0),
                            EndColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0)
                        });
                }
            }

            // Set a new key to start its fade in/out animation if required.
            FrameCount++;
            // With an interval of 5, a key is triggered on every fifth call; an interval of 1 or
            // less triggers on every call.
            if (FrameCount >= layer.Color.RLLightFrame)
            {
                FrameCount = 0;
                Random random = new Random();

                // This loop attempts to find an available key from all the keys.
                // It gives up after 10 attempts.
                int attemptCount = 0;
                int keyIndex;
                // Missing color strings get defaults written into the layer's own color settings,
                // so they stay set on later frames.
                if (layer.Color.RLStartColorLower == null)
                {
                    layer.Color.RLStartColorLower = "#00000000";
                }
                if (layer.Color.RLStartColorUpper == null)
                {
                    layer.Color.RLStartColorUpper = "#FFFFFFFF";
                }
                if (layer.Color.RLEndColorLower == null)
                {
                    layer.Color.RLEndColorLower = "#00000000";
                }
                if (layer.Color.RLEndColorUpper == null)
                {
                    layer.Color.RLEndColorUpper = "#00000000";
                }
                if (layer.Color.RLStartColor == null)
                {
                    layer.Color.RLStartColor = "#FFFFFFFF";
                }
                if (layer.Color.RLEndColor == null)
                {
                    layer.Color.RLEndColor = "#00000000";
                }
                // Picks may repeat and may land on busy keys. If all ten do, no key starts this
                // time, and the next chance comes after another full interval because FrameCount
                // is already reset.
                while (attemptCount < 10)
                {
                    // Next excludes its upper bound, so the index runs from 0 to one less than the
                    // pixel count.
                    keyIndex = random.Next(0, layer.Pixels.Count);
                    if (Keys[keyIndex].AnimationFinished)
                    {
                        // Determine the start color.
                        System.Windows.Media.Color startColor;
                        // A fixed start color takes priority over the random bounds.
                        if (layer.Color.RLStartColorSet)
                        {
                            startColor = new Pixel.LColor(layer.Color.RLStartColor);
                        }
                        else
                        {
                            Pixel.LColor startColorLower = new Pixel.LColor(layer.Color.RLStartColorLower);
                            Pixel.LColor startColorUpper = new Pixel.LColor(layer.Color.RLStartColorUpper);
                            // Each channel is picked between its two bounds, both included.
                            startColor = System.Windows.Media.Color.FromArgb(
                                RandomChannel(random, startColorLower.Alpha, startColorUpper.Alpha),
                                RandomChannel(random, startColorLower.Red, startColorUpper.Red),
                                RandomChannel(random, startColorLower.Green, startColorUpper.Green),
                                RandomChannel(random, startColorLower.Blue, startColorUpper.Blue));
                        }

                        // Determine the end color.
                        System.Windows.Media.Color endColor;
                        // The end color is chosen the same way as the start color, from its own
                        // pair of settings.
                        if (layer.Color.RLEndColorSet)
                        {
                            endColor = new Pixel.LColor(layer.Color.RLEndColor);
                        }
                        else
                        {
                            Pixel.LColor endColorLower = new Pixel.LColor(layer.Color.RLEndColorLower);
                            Pixel.LColor endColorUpper = new Pixel.LColor(layer.Color.RLEndColorUpper);
                            endColor = System.Windows.Media.Color.FromArgb(
                                RandomChannel(random, endColorLower.Alpha, endColorUpper.Alpha),
                                RandomChannel(random, endColorLower.Red, endColorUpper.Red),
                                RandomChannel(random, endColorLower.Green, endColorUpper.Green),
                                RandomChannel(random, endColorLower.Blue, endColorUpper.Blue));
                        }

                        // Set the key to animate at a random color
                        Keys[keyIndex].Set(layer.Color.RLSolidTime, layer.Color.RLFadeTime,
                            startColor,
                            endColor);
                        break;
                    }
                    else
                    {
                        attemptCount++;
                    }
                }
            }

            // Position the random lights and return to drawing.
            List<Pixel> renderedFrame = new List<Pixel>();
            for (int i = 0; i < layer.Pixels.Count; i++)
            {
                // Pixels without a key (KeyID -1), or whose key is not selected in the effect, are
                // output as transparent black.
                if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                {
                    renderedFrame.Add(new Pixel(layer.Pixels[i], new Pixel.LColor(0, 0, 0, 0)));
                    continue;
                }

                if (Keys != null)
                {
                    // Keys was built from the layer's pixels in order, and keys are lit by
                    // position, so Keys[i] holds the animation of pixel i.
                    if (i < Keys.Count && Keys[i].Key == layer.Pixels[i].KeyID)
                    {
                        renderedFrame.Add(new Pixel(layer.Pixels[i], Keys[i].CurrentColor));
                    }
                    else
                    {
                        // A pixel whose position holds no key of the same ID, for example after
                        // the layer's pixels change, stays dark.
                        renderedFrame.Add(new Pixel(layer.Pixels[i], new Pixel.LColor(0, 0, 0, 0)));
                    }
                    continue;
                }
                else
                {
                    renderedFrame.Add(new Pixel(layer.Pixels[i], Keys[i].CurrentColor));
                }
            }

            return renderedFrame;
        }

        /// <summary>
        /// A value from the lower bound to the upper bound, both included; bounds given the other
        /// way round are swapped.
        /// </summary>
        private static byte RandomChannel(Random random, byte lower, byte upper)
        {
            // Random.Next excludes its upper bound, hence the +1. Lower 200 and upper 50 give
            // Next(50, 201), a value from 50 to 200.
            return (byte)random.Next(Math.Min(lower, upper), Math.Max(lower, upper) + 1);
        }
    }
}
