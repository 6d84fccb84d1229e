/*
 * Saves profiles to XML and loads them back, checking that names, layers, effects, colours and
 * selected keys survive. Loading rebuilds Properties.Renderer.Devices for the connected devices
 * and starts rendering them. The tests share that static renderer state, so those that need
 * devices set them up through Connected first. Dispose, which xUnit calls after every test, stops
 * the render threads a load starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Peripheral_FX;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;
using Xunit;
using Layer = Peripheral_FX.Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer;

namespace PeripheralFX.Tests
{
    public class ProfileTests : IDisposable
    {
        private static string PathOf(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles", name + ".xml");
        }

        public void Dispose()
        {
            Properties.Renderer.StopThreads();
        }

        [Fact]
        public void ANewProfileIsSavedAtOnceAndLoadsBackEmpty()
        {
            // Saving a new Profile succeeds, and it loads back under the given name with no
            // devices.
            Assert.True(new Profile().SaveProfile("TestNew"));

            Profile loaded = new Profile();
            Assert.True(loaded.LoadProfile(PathOf("TestNew")));
            Assert.Equal("TestNew", loaded.ProfileName);
            Assert.Empty(loaded.ProfileData.Device);
        }

        [Fact]
        public void LayersSaveAndLoadWithTheirEffectsColoursAndKeys()
        {
            CorsairDevice keyboard = Connected.Keyboard();
            Profile profile = new Profile() { ProfileData = new XmlProfile() };
            profile.AddDevice(keyboard);
            Renderer.RenderDevice device = Properties.Renderer.Devices.Single();
            profile.AddLayer(device);
            profile.AddLayer(device);
            profile.AddLayer(device);
            // Deleting the first of three layers leaves Layer 2 and Layer 3: names follow creation
            // order and are not renumbered.
            profile.DeleteLayer(device, 0);
            Layer layer = device.Profile.Layer[0];
            layer.Effect.Type = LayerEffect.Spectrograph;
            layer.Effect.SelectedKeys = new[] { (int)Keys.A, (int)Keys.S };
            layer.Color.Type = LayerColor.Rainbow;
            layer.Color.Opacity = 77;
            Assert.True(profile.SaveProfile("TestLayers"));

            Profile loaded = new Profile();
            Assert.True(loaded.LoadProfile(PathOf("TestLayers")));

            XmlProfile.ProfileDevice loadedDevice = loaded.ProfileData.Device.Single();
            Assert.Equal(new[] { "Layer 2", "Layer 3" }, loadedDevice.Layer.Select(l => l.Name));
            Layer loadedLayer = loadedDevice.Layer[0];
            Assert.Equal((LayerEffect.Spectrograph, LayerColor.Rainbow, (byte)77), (loadedLayer.Effect.Type, loadedLayer.Color.Type, loadedLayer.Color.Opacity));
            Assert.Equal(new[] { (int)Keys.A, (int)Keys.S }, loadedLayer.Effect.SelectedKeys);
            Renderer.RenderDevice rebuilt = Properties.Renderer.Devices.Single();
            // Loading rebuilt the renderer list, and its device points at the loaded profile
            // device object itself, so edits made through either one are seen by both.
            Assert.Same(loadedDevice, rebuilt.Profile);
            Assert.Equal(163, loadedLayer.Pixels.Count);
        }

        [Fact]
        public void AProfileDeviceThatIsNotConnectedGetsNoRenderDevice()
        {
            Connected.Devices(("M65 RGB", DeviceType.Mouse));
            XmlProfile data = new XmlProfile();
            data.Device.Add(new XmlProfile.ProfileDevice() { Name = "K70 RGB" });
            data.Device.Add(new XmlProfile.ProfileDevice() { Name = "M65 RGB" });
            Assert.True(new Profile() { ProfileData = data }.SaveProfile("TestTwoDevices"));

            Assert.True(new Profile().LoadProfile(PathOf("TestTwoDevices")));

            // Only the connected mouse gets a render device; the keyboard entry in the file is
            // skipped.
            Assert.Equal("M65 RGB", Properties.Renderer.Devices.Single().Device.Name);
        }

        [Fact]
        public void AMissingOrBrokenFileLoadsAsFalse()
        {
            // The folder may not exist yet when this test runs first, so it is created before the
            // truncated XML is written.
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf("TestBroken")));
            File.WriteAllText(PathOf("TestBroken"), "<Profile><Device>");
            Profile profile = new Profile();

            Assert.False(profile.LoadProfile(PathOf("TestMissing")));
            Assert.False(profile.LoadProfile(PathOf("TestBroken")));
            // Both failures return false rather than throwing, and they leave ProfileData unset.
            Assert.Null(profile.ProfileData);
        }

        [Fact]
        public void TheRenderThreadMergesTheLayersOfALoadedProfile()
        {
            CorsairDevice keyboard = Connected.Keyboard();
            XmlProfile data = new XmlProfile();
            XmlProfile.ProfileDevice profileDevice = new XmlProfile.ProfileDevice() { Name = keyboard.Name };
            profileDevice.Layer.Add(new Layer() { Name = "Red" });
            profileDevice.Layer.Add(new Layer() { Name = "Blue" });
            profileDevice.Layer[0].Effect.SelectedKeys = new[] { (int)Keys.Q, (int)Keys.W };
            profileDevice.Layer[0].Color.Color = "#80FF0000";
            profileDevice.Layer[1].Effect.SelectedKeys = new[] { (int)Keys.W, (int)Keys.E };
            profileDevice.Layer[1].Color.Color = "#FF0000FF";
            data.Device.Add(profileDevice);
            Assert.True(new Profile() { ProfileData = data }.SaveProfile("TestRender"));

            Assert.True(new Profile().LoadProfile(PathOf("TestRender")));
            Renderer.RenderDevice device = Properties.Renderer.Devices.Single();
            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 10 ms, for at most 5 s, until a frame exists and key E has turned blue.
            // It then stops the threads so the frame is not replaced while it is checked.
            while (device.Rendered.Count == 0 || device.Rendered[(int)Keys.E].Color.Blue == 0)
            {
                Assert.True(waited.ElapsedMilliseconds < 5000, "No frame was rendered.");
                Thread.Sleep(10);
            }
            Properties.Renderer.StopThreads();

            Pixel.LColor q = device.Rendered[(int)Keys.Q].Color, w = device.Rendered[(int)Keys.W].Color, e = device.Rendered[(int)Keys.E].Color;
            Assert.Equal(new byte[] { 128, 255, 0, 0 }, new[] { q.Alpha, q.Red, q.Green, q.Blue });
            // Layer 0 is drawn over layer 1: on W, half-alpha red over blue gives 128 red and 127
            // blue, as in Blend.Add. Q keeps its half-alpha red, and R, which is in no layer,
            // stays transparent.
            Assert.Equal(new byte[] { 255, 128, 0, 127 }, new[] { w.Alpha, w.Red, w.Green, w.Blue });
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { e.Alpha, e.Red, e.Green, e.Blue });
            Assert.Equal(0, device.Rendered[(int)Keys.R].Color.Alpha);
        }
    }
}
