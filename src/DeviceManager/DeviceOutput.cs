using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Peripheral_FX.Engine;

namespace Peripheral_FX.DeviceManager
{
    /// <summary>
    /// Sends every rendered device's colours to its HID handle on a background thread, paced by
    /// Settings.OutputFramerate.
    /// </summary>
    public class DeviceOutput
    {
        /// <summary>
        /// Every report is 65 bytes: the report id (0) and 64 bytes of data.
        /// </summary>
        public const int ReportLength = 65;

        /// <summary>
        /// A keyboard colour plane holds one byte per Keys value 0..143; the light-bar values
        /// above it are not sent.
        /// </summary>
        public const int KeyboardPlaneLength = 144;

        private const int ChunkDataLength = 60;

        /// <summary>
        /// The thread that sends; one started later replaces it, and the older one then ends.
        /// </summary>
        private volatile Thread OutputThread;

        /// <summary>
        /// Handles whose last write failed, so a failure is logged once and not every frame.
        /// </summary>
        private readonly HashSet<IntPtr> FailingHandles = new HashSet<IntPtr>();

        public void StartThread()
        {
            Thread thread = new Thread(OutputLoop) { IsBackground = true, Name = "Device output" };
            OutputThread = thread;
            thread.Start();
        }

        private void OutputLoop()
        {
            Stopwatch frameTime = new Stopwatch();
            frameTime.Start();
            while (Engine.Properties.ApplicationRunning && OutputThread == Thread.CurrentThread)
            {
                SendFrame();

                // Paced like Renderer.MainLoop: at least 1 ms, so an overrunning frame still
                // yields the CPU.
                Thread.Sleep(Math.Max(1, Engine.Properties.Settings.CalculateFrameTime(frameTime.Elapsed.TotalMilliseconds, Engine.Properties.Settings.OutputFramerate)));
                frameTime.Restart();
            }
        }

        private void SendFrame()
        {
            foreach (Renderer.RenderDevice dev in Engine.Properties.Renderer.Devices.ToList())
            {
                // Taken once: the render thread replaces Rendered with every frame.
                List<Pixel> rendered = dev.Rendered;
                if (dev.Handle == IntPtr.Zero || rendered == null)
                {
                    continue;
                }

                bool sent = true;
                foreach (byte[] report in BuildReports(dev.Device.Type, rendered))
                {
                    if (!WriteFile(dev.Handle, report, report.Length, out int written, IntPtr.Zero))
                    {
                        sent = false;
                        if (FailingHandles.Add(dev.Handle))
                        {
                            Logger.WriteLine(LoggingLevel.Warning, "Couldn't send colours to " + dev.Device.Name + ": " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
                        }
                        break;
                    }
                }
                if (sent)
                {
                    FailingHandles.Remove(dev.Handle);
                }
            }
        }

        /// <summary>
        /// The reports that set a device's colours, each ReportLength bytes with byte 0 the report
        /// id 0. A colour byte is the pixel's channel scaled by its alpha, so a transparent pixel
        /// is off.
        /// <para>Keyboard: a plane of KeyboardPlaneLength bytes per channel (red, green, blue),
        /// indexed by the pixel's KeyID (its Keys value); keys not in the list are off. Each plane
        /// is sent in 60-byte chunks, [1] 0x7F, [2] chunk number from 1, [3] byte count, [4] 0x00,
        /// [5..] data, and then committed with [1] 0x07, [2] 0x28, [3] channel (1 red, 2 green,
        /// 3 blue), [4] chunk count, [5] 0x01, or 0x02 for blue: the frame is complete, show
        /// it. That is 3 × (3 chunks + 1 commit) = 12 reports.</para>
        /// <para>Mouse, mousepad and headset stand: one report, [1] 0x07, [2] 0x22, [3] zone
        /// count, [4] 0x01, then red, green, blue per zone in pixel order (layout order), at most
        /// 20 zones.</para>
        /// Other device types get no reports.
        /// </summary>
        public static List<byte[]> BuildReports(DeviceType type, List<Pixel> rendered)
        {
            List<byte[]> reports = new List<byte[]>();

            switch (type)
            {
                case DeviceType.Keyboard:
                    AddKeyboardReports(reports, rendered);
                    break;
                case DeviceType.Mouse:
                case DeviceType.Mousepad:
                case DeviceType.HeadsetStand:
                    reports.Add(BuildZoneReport(rendered));
                    break;
            }
            return reports;
        }

        private static void AddKeyboardReports(List<byte[]> reports, List<Pixel> rendered)
        {
            byte[][] planes = { new byte[KeyboardPlaneLength], new byte[KeyboardPlaneLength], new byte[KeyboardPlaneLength] };
            foreach (Pixel pixel in rendered)
            {
                if (pixel.KeyID < 0 || pixel.KeyID >= KeyboardPlaneLength)
                {
                    continue;
                }
                planes[0][pixel.KeyID] = Scale(pixel.Color.Red, pixel.Color.Alpha);
                planes[1][pixel.KeyID] = Scale(pixel.Color.Green, pixel.Color.Alpha);
                planes[2][pixel.KeyID] = Scale(pixel.Color.Blue, pixel.Color.Alpha);
            }

            int chunkCount = (KeyboardPlaneLength + ChunkDataLength - 1) / ChunkDataLength;
            for (int channel = 0; channel < 3; channel++)
            {
                for (int chunk = 0; chunk < chunkCount; chunk++)
                {
                    int offset = chunk * ChunkDataLength;
                    int count = Math.Min(ChunkDataLength, KeyboardPlaneLength - offset);
                    byte[] report = new byte[ReportLength];
                    report[1] = 0x7F;
                    report[2] = (byte)(chunk + 1);
                    report[3] = (byte)count;
                    report[4] = 0x00;
                    Array.Copy(planes[channel], offset, report, 5, count);
                    reports.Add(report);
                }

                byte[] commit = new byte[ReportLength];
                commit[1] = 0x07;
                commit[2] = 0x28;
                commit[3] = (byte)(channel + 1);
                commit[4] = (byte)chunkCount;
                commit[5] = (byte)(channel == 2 ? 0x02 : 0x01);
                reports.Add(commit);
            }
        }

        private static byte[] BuildZoneReport(List<Pixel> rendered)
        {
            // 5 header bytes (report id included) and 3 bytes per zone fit 20 zones.
            int zoneCount = Math.Min(rendered.Count, (ReportLength - 5) / 3);
            byte[] report = new byte[ReportLength];
            report[1] = 0x07;
            report[2] = 0x22;
            report[3] = (byte)zoneCount;
            report[4] = 0x01;
            for (int i = 0; i < zoneCount; i++)
            {
                Pixel pixel = rendered[i];
                report[5 + i * 3] = Scale(pixel.Color.Red, pixel.Color.Alpha);
                report[6 + i * 3] = Scale(pixel.Color.Green, pixel.Color.Alpha);
                report[7 + i * 3] = Scale(pixel.Color.Blue, pixel.Color.Alpha);
            }
            return report;
        }

        /// <summary>
        /// The channel scaled by alpha, rounded: 200 at alpha 128 gives 100, any value at alpha 0
        /// gives 0 and at alpha 255 itself.
        /// </summary>
        private static byte Scale(byte value, byte alpha)
        {
            return (byte)((value * alpha + 127) / 255);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr file, byte[] buffer, int numberOfBytesToWrite, out int numberOfBytesWritten, IntPtr overlapped);
    }
}
