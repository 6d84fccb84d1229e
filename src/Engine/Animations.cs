/*
 * Generates per-frame pixel colors for lighting layers: each public method in Generic walks
 * layer.Pixels in order and returns a new list holding one Pixel per entry, colored by one effect.
 * Time-based effects turn a cycle length into a fraction through Sync.AnimationPercent and map
 * that fraction to a phase, a hue or a sweep position. Positions are measured against the device's
 * physical width and height or against the bounding box of the selected keys. Every effect leaves
 * pixels with KeyID -1, or with a key outside layer.Effect.SelectedKeys, fully transparent as
 * (0,0,0,0). When a SpectroKeys list is passed, a pixel is lit only if its index matches a
 * FadeKey.Key, and its alpha goes through that key's Alpha method. The hue-based colors come from
 * HSLtoRGB, and WeightedBlend mixes two colors channel by channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Properties;
using Pixel = Peripheral_FX.Engine.Pixel;
using LColor = Peripheral_FX.Engine.Pixel.LColor;

namespace Peripheral_FX.Engine
{
    public static class Animations
    {

        /// <summary>
        /// Converts a hue in degrees into an opaque color with alpha 255, using the six-sector hue
        /// wheel; Luminosity is scaled by 255, so 1.0 gives full channel strength, and Saturation
        /// sets how far the weakest channel drops.
        /// </summary>
        private static LColor HSLtoRGB(double Hue, double Saturation, double Luminosity)
        {
            // hi picks one of six 60-degree sectors and % 6 folds hues of 360 and above back onto
            // the wheel: a hue of 400 gives floor(6.67) = 6, which becomes sector 0, and f = 0.67
            // is the position inside that sector.
            int hi = Convert.ToInt32(Math.Floor(Hue / 60.0)) % 6;
            double f = Hue / 60.0 - Math.Floor(Hue / 60.0);

            Luminosity = Luminosity * 255;

            // v is the strongest channel, p the weakest, and q and t are the falling and rising
            // channels inside the sector. With Hue 90, Saturation 1 and Luminosity 1 the values
            // are hi 1, f 0.5, v 255, p 0, and q and t both 127, since the byte cast truncates
            // 127.5.
            byte v = (byte)Luminosity;
            byte p = (byte)(Luminosity * (1 - Saturation));
            byte q = (byte)(Luminosity * (1 - f * Saturation));
            byte t = (byte)(Luminosity * (1 - (1 - f) * Saturation));

            // Each sector assigns v, p, q and t to red, green and blue, passed after alpha in
            // LColor's (alpha, red, green, blue) order. The Hue 90 example lands in hi 1 and gives
            // red 127, green 255, blue 0. A negative hi, such as -1 from a hue of -30, matches no
            // test and falls into the last branch.
            if (hi == 0)
                return new LColor(255, v, t, p);
            else if (hi == 1)
                return new LColor(255, q, v, p);
            else if (hi == 2)
                return new LColor(255, p, v, t);
            else if (hi == 3)
                return new LColor(255, p, q, v);
            else if (hi == 4)
                return new LColor(255, t, p, v);
            else
                return new LColor(255, v, p, q);
        }

        /// <summary>
        /// Same conversion with a caller-supplied alpha; the effects below pass layer.Color.Opacity
        /// here, or that opacity after it has gone through a FadeKey's Alpha method.
        /// </summary>
        private static LColor HSLtoRGB(byte Alpha, double Hue, double Saturation, double Luminosity)
        {
            int hi = Convert.ToInt32(Math.Floor(Hue / 60.0)) % 6;
            double f = Hue / 60.0 - Math.Floor(Hue / 60.0);

            Luminosity = Luminosity * 255;

            byte v = (byte)Luminosity;
            byte p = (byte)(Luminosity * (1 - Saturation));
            byte q = (byte)(Luminosity * (1 - f * Saturation));
            byte t = (byte)(Luminosity * (1 - (1 - f) * Saturation));

            if (hi == 0)
                return new LColor(Alpha, v, t, p);
            else if (hi == 1)
                return new LColor(Alpha, q, v, p);
            else if (hi == 2)
                return new LColor(Alpha, p, v, t);
            else if (hi == 3)
                return new LColor(Alpha, p, q, v);
            else if (hi == 4)
                return new LColor(Alpha, t, p, v);
            else
                return new LColor(Alpha, v, p, q);
        }

        /// <summary>
        /// Effect generators that share one signature: the layer by ref, the device for its
        /// physical size, and an optional SpectroKeys list that restricts lighting to the pixel
        /// indexes it names.
        /// </summary>
        public static class Generic
        {

            /// <summary>
            /// Returns a transparent pixel for every layer pixel and ignores the selection, the
            /// device and SpectroKeys.
            /// </summary>
            public static List<Pixel> Blank(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                List<Pixel> pix = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                    pix.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                return pix;
            }

            /// <summary>
            /// Cycles between BColor1 and BColor2. It holds color 1 for BDuration1, blends to color
            /// 2 over BDurationT, holds color 2 for BDuration2, then blends back over a second
            /// BDurationT.
            /// </summary>
            public static List<Pixel> Breathe(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                // One full cycle counts the transition twice; with BDuration1 1000, BDurationT 500
                // and BDuration2 1000 the cycle length is 3000.
                int duration = layer.Color.BDuration1 + layer.Color.BDurationT * 2 + layer.Color.BDuration2;
                double p = Sync.AnimationPercent(duration); //calculate a percent for the color
                LColor blendColor;
                if (layer.Color.BColor1 != null && layer.Color.BColor2 != null)
                {
                    // blendTime is the position inside the cycle, in the same units as the
                    // durations; with the 3000 cycle, a fraction of 0.9 gives 2700.
                    double blendTime = p * duration;

                    if (blendTime <= layer.Color.BDuration1)
                    { // if Color 1 is selected, simply select it
                        blendColor = new LColor(layer.Color.BColor1);
                    }
                    else if (blendTime <= layer.Color.BDuration1 + layer.Color.BDurationT)
                    { //if it's transitioneing from color 1 to 2
                        // With the example durations, blendTime 1500 gives (1500 - 1000) / 500 =
                        // 1, so the blend has fully reached BColor2 when this phase ends.
                        double blendPercent = (blendTime - layer.Color.BDuration1) / layer.Color.BDurationT;
                        blendColor = WeightedBlend(layer.Color.BColor1, blendPercent, layer.Color.BColor2);
                    }
                    else if (blendTime <= layer.Color.BDuration1 + layer.Color.BDurationT + layer.Color.BDuration2)
                    { // if it's in position 2, set it to color 2
                        blendColor = new LColor(layer.Color.BColor2);
                    }
                    else
                    { // if it's transitioning from position 2 to position 1...
                        // The return leg measures time past BDuration1 + BDurationT + BDuration2:
                        // blendTime 2700 gives (2700 - 2500) / 500 = 0.4, which is 40% of the way
                        // from BColor2 back to BColor1.
                        double blendPercent = (blendTime - layer.Color.BDuration1 - layer.Color.BDurationT - layer.Color.BDuration2) / layer.Color.BDurationT;
                        blendColor = WeightedBlend(layer.Color.BColor2, blendPercent, layer.Color.BColor1);
                    }
                }
                else
                {
                    // Both colors must be set; if either is null, every selected pixel gets this
                    // fallback color.
                    blendColor = new LColor("#00000000"); // if there is no color, then blank it out
                }

                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    // A pixel with no key (KeyID -1), or with a key that is not selected, stays
                    // transparent whatever the blend.
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else if (SpectroKeys != null)
                    {
                        // SpectroKeys entries are matched on the pixel's index i in layer.Pixels,
                        // not on its KeyID, with a linear search for each pixel. A selected pixel
                        // with no entry stays transparent, and a matched one keeps the blend's RGB
                        // but takes its alpha from key.Alpha.
                        Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                        if (key != null)
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(blendColor.Alpha), blendColor.Red, blendColor.Green, blendColor.Blue)));
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                        }
                    }
                    else
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], blendColor));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Blends Color into Color2 across a bounding box, taken from the whole device or from
            /// the selected keys, along the axis named by Direction.
            /// </summary>
            public static List<Pixel> Gradient(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                LColor color;
                List<Pixel> newPixList = new List<Pixel>();
                // -1 marks a bound that has not been set yet; for any Center other than Device or
                // Selection, all four bounds keep this value.
                double left = -1, top = -1, right = -1, bottom = -1;

                if (layer.Color.Center == "Device")
                {
                    left = 0;
                    right = dev.physical.width;
                    // Device bounds put top at the full height and bottom at 0, so top holds the
                    // larger Y value.
                    top = dev.physical.height;
                    bottom = 0;
                }
                else if (layer.Color.Center == "Selection")
                {
                    // The Selection box grows over selected pixels only, keeping the smallest
                    // Left, largest Right, smallest Bottom and largest Top. If no key is selected,
                    // the bounds remain -1.
                    foreach (Pixel pix in layer.Pixels)
                    {
                        if (pix.KeyID != -1)
                        {
                            if (layer.Effect.SelectedKeys.Contains(pix.KeyID))
                            {
                                if (left == -1 || pix.Left < left)
                                    left = pix.Left;
                                if (right == -1 || pix.Right > right)
                                    right = pix.Right;
                                if (bottom == -1 || pix.Bottom < bottom)
                                    bottom = pix.Bottom;
                                if (top == -1 || pix.Top > top)
                                    top = pix.Top;
                            }
                        }
                    }
                }

                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    //get the color of the current pixel
                    if (layer.Color.Color != null && layer.Color.Color2 != null)
                    {
                        // The color is worked out for every pixel, selected or not, and only
                        // afterwards does the selection test throw it away.
                        double blendPercent = 0;
                        // Right is 0 at the left bound and 1 at the right bound: with device width
                        // 100, X = 25 gives 0.25, a quarter of the way from Color to Color2, and
                        // Left mirrors this. Up divides by bottom - top, which is negative for
                        // Device bounds, so Y = height gives 0 and Y = 0 gives 1, and Down mirrors
                        // this. Any other Direction leaves blendPercent at 0, which is plain
                        // Color.
                        switch (layer.Color.Direction)
                        {
                            case "Right":
                                blendPercent = (layer.Pixels[i].X - left) / (right - left);
                                break;
                            case "Left":
                                blendPercent = 1 - (layer.Pixels[i].X - left) / (right - left);
                                break;
                            case "Up":
                                blendPercent = (layer.Pixels[i].Y - top) / (bottom - top);
                                break;
                            case "Down":
                                blendPercent = 1 - (layer.Pixels[i].Y - top) / (bottom - top);
                                break;
                        }

                        color = WeightedBlend(layer.Color.Color, blendPercent, layer.Color.Color2);
                    }
                    else
                    {
                        // If either color is missing, every selected pixel uses the fallback
                        // color.
                        color = new LColor("#00000000");
                    }

                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else if (SpectroKeys != null)
                    {
                        // Spectro matching here works on the pixel index, as in Breathe.
                        Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                        if (key != null)
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(color.Alpha), color.Red, color.Green, color.Blue)));
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                        }
                    }
                    else
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], color));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Paints a hue wheel stretched across the device's physical width or height that
            /// scrolls as the animation fraction advances; every lit pixel has full saturation and
            /// brightness, with alpha taken from Opacity.
            /// </summary>
            public static List<Pixel> Rainbow(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                // p moves the pattern: as p goes from 0 to 1 the wheel shifts by one full device
                // width or height, which is one whole 360-degree hue cycle.
                double p = Sync.AnimationPercent(layer.Color.Duration); // calculate percent for the color
                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    // A Duration under 100 blanks every pixel as well, whatever the selection.
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID) || layer.Color.Duration < 100)
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else
                    {
                        // For Right, with width 100, X = 25 and p = 0.1, the hue is (1 - (25 - 10)
                        // / 100) * 360 = 306. Hues outside 0..360 are passed on unchanged and
                        // HSLtoRGB wraps them with its % 6: X = 0 with p = 0.9 gives 684, and
                        // sector 11 % 6 = 5. Any Direction other than the four named keeps myHue
                        // at 1.
                        double myHue = 1;
                        switch (layer.Color.Direction)
                        {
                            case "Right":
                                myHue = (1.0 - ((layer.Pixels[i].X - (p * dev.physical.width)) / dev.physical.width)) * 360;
                                break;
                            case "Left":
                                myHue = ((layer.Pixels[i].X + (p * dev.physical.width)) / dev.physical.width) * 360;
                                break;
                            case "Up":
                                myHue = ((layer.Pixels[i].Y + (p * dev.physical.height)) / dev.physical.height) * 360;
                                break;
                            case "Down":
                                myHue = (1.0 - ((layer.Pixels[i].Y - (p * dev.physical.height)) / dev.physical.height)) * 360;
                                break;
                        }

                        if (SpectroKeys != null)
                        {
                            Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                            if (key != null)
                            {
                                // For spectro pixels, Opacity goes through key.Alpha before the
                                // conversion; other pixels use Opacity directly.
                                newPixList.Add(new Pixel(layer.Pixels[i], HSLtoRGB(key.Alpha(layer.Color.Opacity), myHue, 1.0, 1.0)));
                            }
                            else
                            {
                                newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                            }
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], HSLtoRGB(layer.Color.Opacity, myHue, 1.0, 1.0)));
                        }
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Gives every selected pixel one shared color whose hue travels the full wheel once
            /// per Duration.
            /// </summary>
            public static List<Pixel> SpectrumCycle(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                //calculate percent for the color
                double p = Sync.AnimationPercent(layer.Color.Duration) * 360;
                //if there is a devide by 0 error
                if (Double.IsNaN(p))
                    p = 1.0;
                // mainColor is built once per call and reused for every lit pixel; a fraction of
                // 0.5 gives hue 180. When the fraction is not a number, the guard above replaces
                // it with hue 1.
                LColor mainColor = HSLtoRGB(layer.Color.Opacity, p, 1.0, 1.0);

                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    //get the color of the current pixel
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID) || layer.Color.Duration < 100)
                    {
                        // A Duration below 100 blanks all pixels here too, even though mainColor
                        // has already been computed.
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else if (SpectroKeys != null)
                    {
                        Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                        if (key != null)
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(mainColor.Alpha), mainColor.Red, mainColor.Green, mainColor.Blue)));
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                        }
                    }
                    else
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], mainColor));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Sweeps the hue wheel around a center point: each pixel's hue follows its angle from
            /// the center, and the pattern turns one full revolution per Duration.
            /// </summary>
            public static List<Pixel> Spiral(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                double p = Sync.AnimationPercent(layer.Color.Duration); // calculate percent for the color

                // The center is the device midpoint, or the middle of the selected keys' bounding
                // box; for any other Center value it is the device midpoint, after a warning is
                // logged.
                double centerX = -1, centerY = -1;
                if (layer.Color.Center == "Device")
                {
                    centerX = dev.physical.width / 2.0;
                    centerY = dev.physical.height / 2.0;
                }
                else if (layer.Color.Center == "Selection")
                {
                    // This is the same bounding-box scan as in Gradient; if no key is selected,
                    // every bound stays -1 and the center comes out at (-1, -1).
                    double left = -1, top = -1, right = -1, bottom = -1;
                    foreach (Pixel pix in layer.Pixels)
                    {
                        if (pix.KeyID != -1)
                        {
                            if (layer.Effect.SelectedKeys.Contains(pix.KeyID))
                            {
                                if (left == -1 || pix.Left < left)
                                    left = pix.Left;
                                if (right == -1 || pix.Right > right)
                                    right = pix.Right;
                                if (bottom == -1 || pix.Bottom < bottom)
                                    bottom = pix.Bottom;
                                if (top == -1 || pix.Top > top)
                                    top = pix.Top;
                            }
                        }
                    }
                    centerX = (right + left) / 2.0;
                    centerY = (top + bottom) / 2.0;
                }
                else
                {
                    // Center is rewritten to Device on the caller's layer, so later calls with
                    // this layer take the Device branch instead of logging again.
                    Logger.WriteLine(LoggingLevel.Warning, $"The center of the selected effect was set to: {layer.Color.Center}. This value is incorrect, so it has been changed to: Device.");
                    layer.Color.Center = "Device";
                    centerX = dev.physical.width / 2.0;
                    centerY = dev.physical.height / 2.0;
                }

                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID) || layer.Color.Duration < 100)
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else
                    {
                        // Atan2 gives the pixel's angle around the center in the range -π to π.
                        // Adding π below moves it into 0 to 2π, so one full circle maps onto one
                        // 360-degree hue span.
                        double deltaX = layer.Pixels[i].X - centerX;
                        double deltaY = layer.Pixels[i].Y - centerY;
                        double angle = Math.Atan2(deltaY, deltaX);

                        // For Right, a pixel straight along +X from the center (angle 0) has hue
                        // (1 - (π - p·2π) / 2π) · 360, which is 180 at p 0 and 270 at p 0.25, and
                        // hue falls as the angle grows. Left adds the angle instead, so hue rises
                        // with it. Up and Down are not handled here and keep myHue at 1.
                        double myHue = 1;
                        double rads = 2 * Math.PI;
                        switch (layer.Color.Direction)
                        {
                            case "Right":
                                myHue = (1 - ((angle + Math.PI - p * rads) / rads)) * 360;
                                break;
                            case "Left":
                                myHue = ((angle + Math.PI + p * rads) / rads) * 360;
                                break;
                        }

                        if (SpectroKeys != null)
                        {
                            Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                            if (key != null)
                            {
                                newPixList.Add(new Pixel(layer.Pixels[i], HSLtoRGB(key.Alpha(layer.Color.Opacity), myHue, 1.0, 1.0)));
                            }
                            else
                            {
                                newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                            }
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], HSLtoRGB(layer.Color.Opacity, myHue, 1.0, 1.0)));
                        }
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Lights the selected pixels with Color, or with the fallback color when Color is
            /// null.
            /// </summary>
            public static List<Pixel> Solid(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                LColor mainColor;
                if (layer.Color.Color != null)
                    mainColor = new LColor(layer.Color.Color);
                else
                    mainColor = new LColor("#00000000");

                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else if (SpectroKeys != null)
                    {
                        Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                        if (key != null)
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(mainColor.Alpha), mainColor.Red, mainColor.Green, mainColor.Blue)));
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                        }
                    }
                    else
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], mainColor));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Sweeps a band across the device width: a solid SColorB bar with fades on both sides,
            /// SColor2 behind the band and SColor1 ahead of it, with holds of SDelay between the
            /// sweeps.
            /// </summary>
            public static List<Pixel> Swipe(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                // The cycle has four phases: hold SColor1 for SDelay, sweep for SDuration, hold
                // SColor2 for SDelay, then sweep a second time for SDuration.
                int duration = layer.Color.SDuration * 2 + layer.Color.SDelay * 2;
                double p = Sync.AnimationPercent(duration); // calculate percent for the color
                // The travel distance is the width plus both fades and the bar, so the band starts
                // fully left of X = 0 and ends fully past the right edge; with width 100,
                // SEdgeWidth 10 and SBarWidth 20 it is 140.
                double swipeWidth = dev.physical.width + layer.Color.SEdgeWidth * 2 + layer.Color.SBarWidth;
                int swipeCenterWidth = layer.Color.SBarWidth;
                int swipeOpposingMargin = layer.Color.SEdgeWidth;

                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    LColor c;
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else
                    {
                        // Colorize to linear swipe
                        if (layer.Color.SColor1 != null && layer.Color.SColor2 != null && layer.Color.SColorB != null)
                        {
                            double newTime = p * duration;

                            if (newTime <= layer.Color.SDelay)
                            { // In the no color Zone
                                c = new LColor(layer.Color.SColor1);
                            }
                            else if (newTime <= layer.Color.SDelay + layer.Color.SDuration)
                            {//first part of the animation
                                double blendPercent = (newTime - layer.Color.SDelay) / layer.Color.SDuration;
                                // The center passed in is swipeWidth · blendPercent - bar / 2 -
                                // edge, and swipeCenterWidth / 2 is integer division, so an odd
                                // bar width drops half a unit. In the 100/10/20 example,
                                // blendPercent 0 gives center -20 and RightEdge 0, so every pixel
                                // is ahead of the band and shows SColor1. blendPercent 1 gives
                                // center 120 and LeftEdge 100, so every pixel is behind it and
                                // shows SColor2.
                                var b = new EffectBoundaries(swipeWidth * blendPercent - swipeCenterWidth / 2 - swipeOpposingMargin, swipeCenterWidth,
                                        swipeOpposingMargin);
                                if (layer.Pixels[i].X < b.LeftEdge)
                                {
                                    c = new LColor(layer.Color.SColor2);
                                }
                                else if (layer.Pixels[i].X > b.RightEdge)
                                {
                                    c = new LColor(layer.Color.SColor1);
                                }
                                else if (layer.Pixels[i].X < b.CenterLeftEdge)
                                {
                                    // bp runs from 0 at LeftEdge to 1 at CenterLeftEdge, fading
                                    // from the trailing SColor2 into the bar color.
                                    var bp = (layer.Pixels[i].X - b.LeftEdge) / (b.CenterLeftEdge - b.LeftEdge);
                                    c = WeightedBlend(layer.Color.SColor2, bp, layer.Color.SColorB);
                                }
                                else if (layer.Pixels[i].X > b.CenterRightEdge)
                                {
                                    // bp runs from 0 at CenterRightEdge to 1 at RightEdge, fading
                                    // from the bar color into the leading SColor1.
                                    var bp = (layer.Pixels[i].X - b.CenterRightEdge) / (b.RightEdge - b.CenterRightEdge);
                                    c = WeightedBlend(layer.Color.SColorB, bp, layer.Color.SColor1);
                                }
                                else
                                {
                                    c = new LColor(layer.Color.SColorB);
                                }
                            }
                            else if (newTime <= layer.Color.SDelay * 2 + layer.Color.SDuration)
                            { // in the second holding room.
                                // Between the sweeps the layer holds SColor2, which matches how
                                // the first sweep ends.
                                c = new LColor(layer.Color.SColor2);
                            }
                            else
                            {
                                // Bounce runs blendPercent from 1 back down to 0, so the band
                                // returns right to left with the same color on each side. Any
                                // other SStyle sweeps left to right again with SColor1 and SColor2
                                // swapped. Both styles therefore end the cycle on SColor1, the
                                // color that the next cycle's first hold shows.
                                if (layer.Color.SStyle == "Bounce")
                                {
                                    // second part of the animation (Bounce)
                                    double tempTime = newTime - layer.Color.SDelay * 2 - layer.Color.SDuration; // calculate a new time >w<
                                    // tempTime is the time spent in the final phase; halfway
                                    // through, blendPercent is 0.5, and in the 100/10/20 example
                                    // the center is 140 · 0.5 - 10 - 10 = 50, the middle of the
                                    // device.
                                    double blendPercent = 1 - tempTime / layer.Color.SDuration;
                                    var b = new EffectBoundaries(swipeWidth * blendPercent - swipeCenterWidth / 2 - swipeOpposingMargin, swipeCenterWidth,
                                            swipeOpposingMargin);
                                    if (layer.Pixels[i].X < b.LeftEdge)
                                    {
                                        c = new LColor(layer.Color.SColor2);
                                    }
                                    else if (layer.Pixels[i].X > b.RightEdge)
                                    {
                                        c = new LColor(layer.Color.SColor1);
                                    }
                                    else if (layer.Pixels[i].X < b.CenterLeftEdge)
                                    {
                                        var bp = (layer.Pixels[i].X - b.LeftEdge) / (b.CenterLeftEdge - b.LeftEdge);
                                        c = WeightedBlend(layer.Color.SColor2, bp, layer.Color.SColorB);
                                    }
                                    else if (layer.Pixels[i].X > b.CenterRightEdge)
                                    {
                                        var bp = (layer.Pixels[i].X - b.CenterRightEdge) / (b.RightEdge - b.CenterRightEdge);
                                        c = WeightedBlend(layer.Color.SColorB, bp, layer.Color.SColor1);
                                    }
                                    else
                                    {
                                        c = new LColor(layer.Color.SColorB);
                                    }
                                }
                                else
                                {
                                    double tempTime = newTime - layer.Color.SDelay * 2 - layer.Color.SDuration; // calculate a new time >w<
                                    double blendPercent = tempTime / layer.Color.SDuration;
                                    var b = new EffectBoundaries(swipeWidth * blendPercent - swipeCenterWidth / 2 - swipeOpposingMargin, swipeCenterWidth,
                                        swipeOpposingMargin);
                                    if (layer.Pixels[i].X < b.LeftEdge)
                                    {
                                        c = new LColor(layer.Color.SColor1);
                                    }
                                    else if (layer.Pixels[i].X > b.RightEdge)
                                    {
                                        c = new LColor(layer.Color.SColor2);
                                    }
                                    else if (layer.Pixels[i].X < b.CenterLeftEdge)
                                    {
                                        var bp = (layer.Pixels[i].X - b.LeftEdge) / (b.CenterLeftEdge - b.LeftEdge);
                                        c = WeightedBlend(layer.Color.SColor1, bp, layer.Color.SColorB);
                                    }
                                    else if (layer.Pixels[i].X > b.CenterRightEdge)
                                    {
                                        var bp = (layer.Pixels[i].X - b.CenterRightEdge) / (b.RightEdge - b.CenterRightEdge);
                                        c = WeightedBlend(layer.Color.SColorB, bp, layer.Color.SColor2);
                                    }
                                    else
                                    {
                                        c = new LColor(layer.Color.SColorB);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // All three swipe colors must be set; otherwise each selected pixel
                            // gets the fallback color.
                            c = new LColor("#00000000"); // if there is no color, set to nothing
                        }

                        if (SpectroKeys != null)
                        {
                            Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                            if (key != null)
                            {
                                newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(c.Alpha), c.Red, c.Green, c.Blue)));
                            }
                            else
                            {
                                newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                            }
                        }
                        else
                            newPixList.Add(new Pixel(layer.Pixels[i], c));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Lights selected pixels with WindowsAccent.AccentColor. That class reads the color
            /// from the DWM colorization parameters in its static constructor and refreshes it when
            /// its WndProc receives WM_DWMCOLORIZATIONCOLORCHANGED. The fully qualified name is
            /// needed because inside Generic the simple name WindowsAccent binds to this method.
            /// </summary>
            public static List<Pixel> WindowsAccent(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, CorsairDevice dev, List<Renderer.FadeKey> SpectroKeys = null)
            {
                List<Pixel> newPixList = new List<Pixel>();
                for (int i = 0; i < layer.Pixels.Count; i++)
                {
                    if (layer.Pixels[i].KeyID == -1 || !layer.Effect.SelectedKeys.Contains(layer.Pixels[i].KeyID))
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                    }
                    else if (SpectroKeys != null)
                    {
                        Renderer.FadeKey key = SpectroKeys.FirstOrDefault(x => x.Key == i);
                        if (key != null)
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(key.Alpha(Peripheral_FX.Engine.WindowsAccent.AccentColor.Alpha), Peripheral_FX.Engine.WindowsAccent.AccentColor.Red, Peripheral_FX.Engine.WindowsAccent.AccentColor.Green, Peripheral_FX.Engine.WindowsAccent.AccentColor.Blue)));
                        }
                        else
                        {
                            newPixList.Add(new Pixel(layer.Pixels[i], new LColor(0, 0, 0, 0)));
                        }
                    }
                    else
                    {
                        newPixList.Add(new Pixel(layer.Pixels[i], Peripheral_FX.Engine.WindowsAccent.AccentColor));
                    }
                }
                return newPixList;
            }

            /// <summary>
            /// Mixes the two colors linearly on each channel: a - (a - b) · blendPercent gives a at
            /// 0 and b at 1, so red 200 to red 100 at 0.25 gives 175, and the byte cast truncates
            /// any fraction.
            /// </summary>
            private static LColor WeightedBlend(LColor a, double blendPercent, LColor b)
            {
                byte alpha = (byte)(a.Alpha - (a.Alpha - b.Alpha) * blendPercent);
                byte red = (byte)(a.Red - (a.Red - b.Red) * blendPercent);
                byte green = (byte)(a.Green - (a.Green - b.Green) * blendPercent);
                byte blue = (byte)(a.Blue - (a.Blue - b.Blue) * blendPercent);
                return new LColor(alpha, red, green, blue);
            }

            /// <summary>
            /// Parses both strings with the LColor string constructor and passes them on to the
            /// LColor overload.
            /// </summary>
            private static LColor WeightedBlend(string color1, double blendPercent, string color2)
            {
                return WeightedBlend(new LColor(color1), blendPercent, new LColor(color2));
            }

            /// <summary>
            /// A class which describes boundaries of an individual edge. Used by animations which move an effect
            /// about the center of device, such as "Swipe."
            /// </summary>
            private class EffectBoundaries
            {
                public double Center { get; set; } // middle of the effect

                public double CenterLeftEdge { get; set; } // the start of the effect bar

                public double CenterRightEdge { get; set; } // the end of the effect bar

                public double LeftEdge { get; set; } // the start of the effect

                public double RightEdge { get; set; } //the end of the effect

                /// <summary>
                /// With center 120, barWidth 20 and fadeWidth 10, the bar spans 110 to 130 and the
                /// fades widen it to 100 to 140; barWidth / 2.0 is floating-point, so an odd width
                /// splits evenly around the center.
                /// </summary>
                public EffectBoundaries(double center, int barWidth, int fadeWidth)
                {
                    Center = center;
                    CenterLeftEdge = center - barWidth / 2.0;
                    CenterRightEdge = center + barWidth / 2.0;
                    LeftEdge = CenterLeftEdge - fadeWidth;
                    RightEdge = CenterRightEdge + fadeWidth;
                }
            }
        }
    }
}
