/*
 * Turns the current audio FFT frame into lit keys for one layer. ProcessFftData picks the FFT bins
 * inside the layer's frequency range, averages groups of bins into heights from their dB values,
 * and maps each group to an x position. It then draws a line from the previous point with
 * Bresenham's algorithm and restarts the fade timers of keys under that line. The fade timers
 * persist per layer between calls, while LastCoordinate and FadeTime are instance fields rewritten
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peripheral_FX.DeviceManager.HidDevices;
using Peripheral_FX.DeviceManager.XmlClasses;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Color = System.Windows.Media.Color;

namespace Peripheral_FX.Engine
{
    public class Spectrograph
    {
        /// <summary>
        /// Fade state of each layer, created on that layer's first call from its pixels. The table
        /// holds its layers weakly, so deleted layers drop out.
        /// </summary>
        private ConditionalWeakTable<XmlProfile.ProfileDevice.ProfileDeviceLayer, List<Renderer.FadeKey>> Keys;
        /// <summary>
        /// Replaced at the start of every ProcessFftData call before anything reads it.
        /// </summary>
        private int FadeTime = 300;
        public Spectrograph()
        {
            Keys = new ConditionalWeakTable<XmlProfile.ProfileDevice.ProfileDeviceLayer, List<Renderer.FadeKey>>();
        }

        /// <summary>
        /// An integer point in device units. Y grows downward, so louder groups get a smaller Y.
        /// </summary>
        class Coordinate
        {
            public int X { get; set; }
            public int Y { get; set; }
        }

        private Coordinate LastCoordinate { get; set; }
        /// <summary>
        /// Returns the layer's fade keys after restarting those hit this frame, or null when no
        /// audio frame is available.
        /// </summary>
        public List<Renderer.FadeKey> ProcessFftData(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, int deviceWidth, int deviceHeight, string deviceName)
        {
            if (!Properties.Audio.IsReady)
            {
                return null;
            }

            // Bin i of this frame is taken to lie at i * SampleRate / frame.Length Hz.
            var frame = Properties.Audio.GetFrame();

            if (frame == null)
            {
                return null;
            }

            // https://stackoverflow.com/questions/2290470/get-frequency-of-sound
            // https://stackoverflow.com/questions/15516192/calculate-frequency-from-fft-bin-index

            int lowestBin = FindLowestBin(Properties.Audio.SampleRate, frame.Length, layer.Effect.SpectroFrequencyRangeLow);
            int highestBin = FindHighestBin(Properties.Audio.SampleRate, frame.Length, layer.Effect.SpectroFrequencyRangeHigh);

            // Each frame's line starts at (0,0), the top-left corner, so the first segment runs
            // from there to the first group's point; DrawSlope never draws column 0.
            LastCoordinate = new Coordinate()
            {
                X = 0,
                Y = 0
            };

            if (!layer.Effect.SpectroFadeAway)
            {
                // Without fade-away, keys get a 10 ms timer and go dark almost as soon as the line
                // leaves them.
                FadeTime = 10;
            } else
            {
                FadeTime = layer.Effect.SpectroFadeAwayTime;
            }

            // Fade keys are made once per layer from its pixels at that moment, so later changes
            // to layer.Pixels do not reach this list.
            if (!Keys.TryGetValue(layer, out List<Renderer.FadeKey> keys))
            {
                // First run of spectrograph on this layer
                keys = new List<Renderer.FadeKey>();
                // keys includes the -1 placeholder pixels, so several FadeKeys can share Key -1.
                foreach (Pixel p in layer.Pixels)
                {
                    keys.Add(new Renderer.FadeKey()
                    {
                        Key = p.KeyID,
                        NewSet = true,
                        FadeTime = FadeTime
                    });
                }
                Keys.Add(layer, keys);
            }

            // Steps through groups of SpectroBinsPerPoint bins, starting at lowestBin and stopping
            // before highestBin. A group reads bins i to i + SpectroBinsPerPoint - 1.
            for (int i = lowestBin; i < highestBin; i += layer.Effect.SpectroBinsPerPoint)
            {
                double totalPosition = 0;

                for (int j = 0; j < layer.Effect.SpectroBinsPerPoint; j++)
                {
                    totalPosition += GetYPosition(ref layer, frame[j + i], deviceWidth, deviceHeight, i, lowestBin, highestBin);
                }

                // The group's average height becomes one point of the line.
                AddResult(ref layer, i, (totalPosition / layer.Effect.SpectroBinsPerPoint), lowestBin, highestBin, deviceWidth, deviceHeight, deviceName, ref keys);
            }

            return keys;
        }

        /// <summary>
        /// Returns the first bin at or above minFrequency, using integer math. For example, at
        /// 48000 Hz with 1024 samples and 100 Hz, bin 2 gives 93 and bin 3 gives 140, so 3 is
        /// returned. Returns 0 if no bin below N/2 reaches the limit.
        /// </summary>
        private int FindLowestBin(int inputFrequency, int sampleCount, int minFrequency)
        {
            for (int i = 0; i < sampleCount / 2; i++)
            {
                if ((i * inputFrequency / sampleCount) >= minFrequency)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Walks down from bin N/2 to the first bin at or below maxFrequency. With the same rate
        /// and size and 1000 Hz, bin 22 gives 1031 and bin 21 gives 984, so 21 is returned. Returns
        /// N/2 if none of bins 1 to N/2 qualifies.
        /// </summary>
        private int FindHighestBin(int inputFrequency, int sampleCount, int maxFrequency)
        {
            for (int i = sampleCount / 2; i > 0; i--)
            {
                if ((i * inputFrequency / sampleCount) <= maxFrequency)
                {
                    return i;
                }
            }

            return sampleCount / 2;
        }

        /// <summary>
        /// Gets an FFT's value as a physical coordinate on the device
        /// </summary>
        /// <param name="layer">The layer of the profile the FFT is on (which contains its settings)</param>
        /// <param name="c">The actual FFT bin (FFT[i])</param>
        private double GetYPosition(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, NAudio.Dsp.Complex c, int deviceWidth, int deviceHeight, int xPosition, int lowestBin, int highestBin)
        {
            // https://stackoverflow.com/questions/11773099/converting-db-to-linear-scale
            var dB = 10 * Math.Log10(Math.Sqrt((c.X * c.X) + (c.Y * c.Y)));

            // The boost grows with the bin's position, so higher bins are lifted by up to
            // SpectroBoostAmount dB.
            if (layer.Effect.SpectroBoostHigherFrequencies)
            {
                // The way that this works is by nudging the frequencies to a dB value higher than is intended.
                // We determine what to nudge by based on the x-position and then use that coloring.
                if (layer.Effect.SpectroLogarithmicFrequency)
                {
                    // The boost grows linearly with the bin's offset from the lowest bin, relative to
                    // the range width.
                    double boostPercentage = (double)(xPosition - lowestBin) / (highestBin - lowestBin);
                    dB += boostPercentage * layer.Effect.SpectroBoostAmount;
                } else
                {
                    // With SpectroLogarithmicFrequency off, the boost uses the log of the bin
                    // index in base deviceWidth, divided by the width of the bin range.
                    double boostPercentage = Math.Log(xPosition, deviceWidth) / (highestBin - lowestBin);
                    dB += boostPercentage * layer.Effect.SpectroBoostAmount;
                }
            }

            // Cap the values to the range that we were asked to
            if (dB < layer.Effect.SpectroDecibelRangeLow)
            {
                // A magnitude of zero gives negative infinity dB, which this clamp lifts to the
                // low bound.
                dB = layer.Effect.SpectroDecibelRangeLow;
            }

            if (dB > layer.Effect.SpectroDecibelRangeHigh)
            {
                dB = layer.Effect.SpectroDecibelRangeHigh;
            }

            // Maps the clamped dB to 0 at the low bound and 1 at the high bound. For example, a
            // range of -60 to 0 and a value of -20 dB give 1 - (-20 / -60) = 0.667.
            var percentage = ((dB - layer.Effect.SpectroDecibelRangeHigh) / (layer.Effect.SpectroDecibelRangeLow - layer.Effect.SpectroDecibelRangeHigh));
            percentage = 1 - percentage;
            if (percentage != 0 && layer.Effect.SpectroLogarithmicVolume)
            {
                // Applies a base-100 log: 0.667 becomes 1 + log100(0.667) = 0.912, 0.01 becomes 0,
                // and anything below 0.01 goes negative.
                percentage = 1 + Math.Log(percentage, 100);
            }

            // The result is a height in device units, measured up from the bottom; AddResult turns
            // it into a Y coordinate.
            return percentage * deviceHeight;
        }

        /// <summary>
        /// Joins this group's point to the previous one and makes it the start of the next segment.
        /// </summary>
        private void AddResult(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, int index, double power, int lowestBin, int highestBin, int deviceWidth, int deviceHeight, string deviceName, ref List<Renderer.FadeKey> keys)
        {
            // Convert bin position (index) to a physical position
            
            var position = CalculateBinPos(ref layer, index, lowestBin, highestBin, deviceWidth);
            // Subtracting from deviceHeight flips the axis, so a louder group sits nearer the top.
            var coordinate = new Coordinate()
            {
                X = position,
                Y = deviceHeight - (int)power
            };

            DrawSlope(ref layer, LastCoordinate, coordinate, deviceWidth, deviceHeight, ref keys);

            LastCoordinate = coordinate;
        }

        /// <summary>
        /// Draws the segment from c1 to c2 with Bresenham's algorithm. It restarts the fade timer
        /// of every key that lies below a drawn point inside that point's slope-widened window.
        /// </summary>
        private void DrawSlope(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, Coordinate c1, Coordinate c2, int deviceWidth, int deviceHeight, ref List<Renderer.FadeKey> keys)
        {
            if (c1.X == c2.X && c1.Y == c2.Y)
            {
                return;
            }

            // A segment with any coordinate at or below -100000 is skipped entirely.
            if (c1.X <= -100000 || c2.X <= -100000 || c1.Y <= -100000 || c2.Y <= -100000)
            {
                return;
            }
            var dx = c2.X - c1.X;
            var dy = c2.Y - c1.Y;
            var incx = 0;
            if (dx < 0) incx = -1;
            else if (dx > 0) incx = 1;

            var incy = 0;
            if (dy < 0) incy = -1;
            else if (dy > 0) incy = 1;

            var pdx = 0;
            if (dx < 0) pdx = -1;
            else if (dx > 0) pdx = 1;

            var pdy = 0;

            // Calculate distance
            var lengthx = Math.Abs(dx);
            var lengthy = Math.Abs(dy);
            // Makes lengthx the longer axis and lengthy the shorter. pdx and pdy then step along
            // the longer axis only, while incx and incy step diagonally.
            if (lengthx <= lengthy)
            {
                lengthx = Math.Abs(dy);
                lengthy = Math.Abs(dx);

                if (dy < 0) pdy = -1;
                else if (dy > 0) pdy = 1;

                pdx = 0;
            }

            // The error term starts at half the long length, so the short-axis step happens midway
            // and rounds to the nearest pixel.
            int es = lengthx >> 1;

            // Bresenham's line algorithm.
            var drawX = c1.X;
            var drawY = c1.Y;

            var slope = layer.Effect.SpectroSlope;
            List<Pixel> drawnPixels = new List<Pixel>();
            for (int i = 0; i <= lengthx; i++)
            {
                // Only draw points that lie within the device bounds.
                if (drawX >= 1 && drawX < deviceWidth)
                {
                    if (drawY >= 0 && drawY < deviceHeight)
                    {
                        // With d = p.Y - drawY, which must be positive because the point lies
                        // above the key center, a key matches when drawX lies between p.Left -
                        // d*slope and p.Right + d*slope. For example, a slope of 0.5 with a key
                        // center at Y 50 and a point at Y 30 widens the window by 10 on each side.
                        // Placeholders with KeyID -1 never match.
                        var pixels = layer.Pixels.FindAll(p => p.KeyID != -1 && ((drawX - ((drawY - p.Y) * slope)) >= p.Left && (drawX + ((drawY - p.Y) * slope) <= p.Right) && drawY < p.Y));
                        drawnPixels.AddRange(pixels);
                    }
                }
                es += lengthy;
                // When the error reaches the long length the step moves on both axes; otherwise it
                // moves only along the long one.
                if (es >= lengthx)
                {
                    es -= lengthx;
                    drawX += incx;
                    drawY += incy;
                }
                else
                {
                    drawX += pdx;
                    drawY += pdy;
                }
            }
            // A key hit by several points of the segment is restarted only once.
            drawnPixels = drawnPixels.GroupBy(x => x.KeyID).Select(grp => grp.First()).ToList();
            foreach (Pixel p in drawnPixels)
            {
                // The first fade key with this KeyID is restarted with this call's FadeTime.
                Renderer.FadeKey specificKey = keys.FirstOrDefault(x => x.Key == p.KeyID);
                if (specificKey != null)
                {
                    specificKey.FadeTime = FadeTime;
                    specificKey.Set();
                }
            }
        }


        /// <summary>
        /// Maps a bin index to an x position, with percent running from 0 at first to 1 at last -
        /// 1. For example, first 3, last 21 and col 12 give 9 / 17 = 0.529. On a 400-wide device
        /// that is x = 211 linearly, or (1 + log100(0.529)) * 400 = 344 logarithmically.
        /// </summary>
        private int CalculateBinPos(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer, int col, int first, int last, int deviceWidth)
        {
            var percent = (double)(col - first) / (last - 1 - first);
            if (layer.Effect.SpectroLogarithmicFrequency)
            {
                if (percent == 0.0d)
                {
                    return 0;
                }
                else if (percent >= 1.0d)
                {
                    // A percent at or above 1 maps to deviceWidth, which lies outside the columns
                    // DrawSlope draws.
                    return deviceWidth;
                }
                else
                {
                    return (int)((1.0d + Math.Log(percent, 100)) * deviceWidth);
                }
            }
            else
            {
                return (int)(percent * deviceWidth);
            }
        }
    }
}
