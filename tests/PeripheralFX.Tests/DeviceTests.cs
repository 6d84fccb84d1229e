/*
 * Loads shipped device definitions through Connected, which replaces the shared Properties device
 * lists each time. The tests then check the pixels a render device builds and the byte reports
 * DeviceOutput builds from a frame.
 */
using System.Collections.Generic;
using System.Linq;
using Peripheral_FX;
using Peripheral_FX.DeviceManager;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;
using Xunit;

namespace PeripheralFX.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void EveryShippedDefinitionLoadsInTheOrderTheDevicesWereFound()
        {
            List<CorsairDevice> devices = Connected.Devices(("ST100 RGB", DeviceType.HeadsetStand), ("K70 RGB", DeviceType.Keyboard),
                ("MM800 RGB Polaris", DeviceType.Mousepad), ("M65 RGB", DeviceType.Mouse));

            Assert.Equal(new[] { "ST100 RGB", "K70 RGB", "MM800 RGB Polaris", "M65 RGB" }, devices.Select(d => d.Name));
            // Each loaded definition keeps the position and type of its HID device in the found
            // list.
            Assert.Equal(Properties.HidDevices.Corsair.Select(d => d.Type), devices.Select(d => d.Type));
            Assert.All(devices, d => Assert.NotEmpty(d.layout[0].key));
        }

        [Fact]
        public void ADeviceWithoutADefinitionLeavesBothListsAligned()
        {
            List<CorsairDevice> devices = Connected.Devices(("Unknown Thing", DeviceType.Keyboard), ("M65 RGB", DeviceType.Mouse));

            // An unknown device is dropped from both lists, so index i still names the same device
            // in each.
            Assert.Equal("M65 RGB", devices.Single().Name);
            Assert.Equal("M65 RGB", Properties.HidDevices.Corsair.Single().Name);
        }

        [Fact]
        public void KeyboardPixelsAreIndexedByKeysValueAtPhysicalPositions()
        {
            CorsairDevice keyboard = Connected.Keyboard();

            // Rendering an empty profile yields the keyboard's pixel list, indexed by Keys value;
            // gaps such as index 19 hold placeholder pixels with key id -1.
            List<Pixel> pixels = new Renderer.RenderDevice(new XmlProfile.ProfileDevice(), keyboard).Rendered;

            Assert.Equal(163, pixels.Count);
            Pixel q = pixels[(int)Keys.Q], w = pixels[(int)Keys.W], escape = pixels[(int)Keys.Escape];
            Assert.Equal(((int)Keys.Q, "Q"), (q.KeyID, q.Name));
            Assert.Equal(-1, pixels[19].KeyID);
            Assert.True(q.X < w.X && escape.Y < q.Y);
            Assert.InRange(q.X, 0, keyboard.physical.width);
            // Escape has the smaller Y, and around each key centre Bottom is numerically below
            // Top.
            Assert.True(q.Left < q.X && q.X < q.Right && q.Bottom < q.Y && q.Y < q.Top);
        }

        [Fact]
        public void MouseMousepadAndStandPixelsFollowTheirZones()
        {
            List<CorsairDevice> devices = Connected.Devices(("M65 RGB", DeviceType.Mouse), ("MM800 RGB Polaris", DeviceType.Mousepad), ("ST100 RGB", DeviceType.HeadsetStand));

            List<Pixel>[] pixels = devices.Select(d => new Renderer.RenderDevice(new XmlProfile.ProfileDevice(), d).Rendered).ToArray();

            // Zone ids start at 0 while zone names start at 1, as the mousepad lists show.
            Assert.Equal(new[] { 0, 1, 2, 3 }, pixels[0].Select(p => p.KeyID));
            Assert.Equal(Enumerable.Range(0, 15), pixels[1].Select(p => p.KeyID));
            Assert.Equal(Enumerable.Range(1, 15).Select(i => "MouseMat_Zone" + i), pixels[1].Select(p => p.Name));
            Assert.Equal(Enumerable.Range(1, 9).Select(i => "HeadsetStand_Zone" + i), pixels[2].Select(p => p.Name));
        }

        [Fact]
        public void KeyboardReportsCarryEachChannelPlaneScaledByAlpha()
        {
            List<Pixel> frame = new List<Pixel>()
            {
                new Pixel(0, 0, 255, 200, 0, 10, (int)Keys.Q, "Q"),
                new Pixel(0, 0, 128, 200, 200, 200, (int)Keys.KeypadEnter, "KeypadEnter"),
                new Pixel(0, 0, 255, 255, 255, 255, (int)Keys.Led_TopZone1, "Led_TopZone1")
            };

            List<byte[]> reports = DeviceOutput.BuildReports(DeviceType.Keyboard, frame);

            // The asserts imply 60 key bytes per report after a five-byte header: KeypadEnter sits
            // in report 2 at offset 5 + id − 120, and its red 200 at alpha 128 becomes 200 × 128 /
            // 255 ≈ 100. Report 8 carries Q's blue.
            Assert.Equal(12, reports.Count);
            Assert.All(reports, r => Assert.Equal(65, r.Length));
            Assert.Equal(new byte[] { 0, 0x7F, 1, 60, 0 }, reports[0].Take(5));
            Assert.Equal(200, reports[0][5 + (int)Keys.Q]);
            Assert.Equal(100, reports[2][5 + (int)Keys.KeypadEnter - 120]);
            Assert.Equal(new byte[] { 0, 0x07, 0x28, 3, 3, 0x02 }, reports[11].Take(6));
            Assert.Equal(10, reports[8][5 + (int)Keys.Q]);
        }

        [Fact]
        public void ZoneReportsCarryRgbPerZoneInOrder()
        {
            List<Pixel> frame = new List<Pixel>()
            {
                new Pixel(0, 0, 255, 1, 2, 3, 0, "Mouse1"),
                new Pixel(0, 0, 0, 255, 255, 255, 1, "Mouse2")
            };

            byte[] report = DeviceOutput.BuildReports(DeviceType.Mouse, frame).Single();

            // Each zone's red, green and blue follow the header in zone order, scaled by alpha, so
            // the transparent second zone sends zeros even though it is white.
            Assert.Equal(new byte[] { 0, 0x07, 0x22, 2, 0x01, 1, 2, 3, 0, 0, 0 }, report.Take(11));
        }
    }
}
