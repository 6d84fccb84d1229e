/*
 * Drives per-device lighting. Each RenderDevice is built from a profile device and its layout
 * data, which yields a list of Pixel positions that every layer of that device shares.
 * StartThreads launches one MainLoop thread per device. Each loop renders every layer through its
 * effect and color animation, merges the layers into RenderDevice.Rendered, may post a live
 * preview to the UI, then sleeps for the rest of the frame. The threads run while the application
 * and renderer flags stay true; StopThreads clears the renderer flag and waits for them to end,
 * and FadeKey, RandomLightsKey and Blend hold the timing and color arithmetic.
 */
using NAudio.Dsp;
using Peripheral_FX.DeviceManager.HidDevices;
using Peripheral_FX.DeviceManager.XmlClasses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Peripheral_FX.DeviceManager;

namespace Peripheral_FX.Engine
{
    public class Renderer
    {
        /// <summary>
        /// Gets one entry per NewDevice call. StartThreads reads it to create one thread per
        /// device, so a device added after the start gets no thread until the next start.
        /// </summary>
        public List<RenderDevice> Devices { get; set; }
        /// <summary>
        /// Filled by StartThreads and emptied by StopThreads once every thread has ended.
        /// </summary>
        private List<Thread> Threads { get; set; }
        public Thread RenderThread { get; set; }

        /// <summary>
        /// Pairs a profile device with its layout description and HID handle, and keeps the merged
        /// output of the latest frame in Rendered.
        /// </summary>
        public class RenderDevice
        {
            public XmlProfile.ProfileDevice Profile { get; set; }
            public Peripheral_FX.DeviceManager.XmlClasses.CorsairDevice Device { get; set; }
            public IntPtr Handle { get; set; } // HID Handle
            /// <summary>
            /// Starts as the layout list from DetermineKeys; MergeLayers replaces it with a new
            /// merged list every frame.
            /// </summary>
            public List<Pixel> Rendered { get; set; }

            public RenderDevice(XmlProfile.ProfileDevice dev, CorsairDevice corsairDevice)
            {
                Profile = dev;
                Device = corsairDevice;
                // The profile's name is overwritten with the device's name, so from here on the
                // profile carries the device's name.
                Profile.Name = corsairDevice.Name;

                // Determine locations of keys using Corsair location information
                List<Pixel> result = DetermineKeys(ref corsairDevice);

                // Rendered and every layer's Pixels below point at this same list object, so until
                // the first merge they are one list.
                Rendered = result;

                foreach (XmlProfile.ProfileDevice.ProfileDeviceLayer layer in Profile.Layer)
                {
                    layer.Pixels = result;
                }

                // The HID entry is matched by exact name only, and the first entry with that name
                // is used.
                var hidDevice = Properties.HidDevices.Corsair.FirstOrDefault(x => x.Name == corsairDevice.Name);
                if (hidDevice == null)
                {
                    // Hid device not found?
                    Handle = IntPtr.Zero;
                    // With no match the device still renders; only its Handle stays zero.
                    return;
                }

                Handle = hidDevice.Handle;
            }

            /// <summary>
            /// Builds one Pixel per addressable light. Keyboards yield one entry per key ID tried,
            /// mice yield a fixed number of unplaced pixels, and mousepads and headset stands yield
            /// one entry per strip from the first layout. Other device types yield an empty list.
            /// The ref parameter is only read here.
            /// </summary>
            private List<Pixel> DetermineKeys(ref CorsairDevice dev)
            {
                Logger.WriteLine(LoggingLevel.Debug, "Determining key coordinates for " + dev.Name);
                List<Pixel> keys = new List<Pixel>();
                if (dev.Type == DeviceType.Keyboard)
                {
                    // Scales layout units to physical units per axis. For example, a physical
                    // width of 400 over a logical width of 200 gives 2.0, so every layout x
                    // doubles.
                    double horizontalMultiplier = (double)dev.physical.width / dev.logical.width;
                    double verticalMultiplier = (double)dev.physical.height / dev.logical.height;

                    // Each key ID from 0 to 162 is cast to Keys and matched to a layout key by its
                    // enum name. A missing key still adds a placeholder with KeyID -1 at (0,0), so
                    // the list always has 163 entries in ID order.
                    for (int i = 0; i < 163; i++)
                    {
                        // SingleOrDefault throws if the first layout holds two keys with the same
                        // name.
                        var matchedKey = dev.layout[0].key.SingleOrDefault(x => x.name == ((Keys)i).ToString());
                        if (matchedKey == null)
                        {
                            keys.Add(new Pixel(0, 0, -1, "none"));
                        }
                        else
                        {
                            KeySquare square = new KeySquare(matchedKey);
                            KeySquare.Coordinate point = square.GetPhysicalCenter(horizontalMultiplier, verticalMultiplier);
                            // Only keyboard pixels receive their KeySquare; the other branches
                            // build Pixel without one.
                            keys.Add(new Pixel(point.X, point.Y, i, matchedKey.name, square));
                        }
                    }
                }
                else if (dev.Type == DeviceType.Mouse)
                {
                    // 4 Keys: Scroll, left, right, and logo keys
                    int keyCount = 4;
                    // A mouse whose name contains this substring gets a fifth pixel.
                    if (dev.Name.Contains("Scimitar"))
                    {
                        // Scimitar - 5 Keys: 3 scroll, left, and right. No logo key.
                        keyCount = 5;
                    }
                    for (int i = 0; i < keyCount; i++)
                    {
                        // Mouse pixels carry KeyIDs 0 to keyCount-1, all at (0,0) with the name
                        // none, since no layout data is read for mice.
                        keys.Add(new Pixel(0, 0, i, "none"));
                    }
                }
                else if (dev.Type == DeviceType.Mousepad)
                {
                    // Mousepads are 15 discrete strips (they are handled like they are a "keyboard" by corsair)
                    // Strip ID: 0-14, left to right
                    double horizontalMultiplier = (double)dev.physical.width / dev.logical.width;
                    double verticalMultiplier = (double)dev.physical.height / dev.logical.height;
                    // Strip i takes the name of the i-th key in the first layout. Enum.Parse
                    // throws if that name is not a Keys member, and the layout must hold at least
                    // 15 keys.
                    for (int i = 0; i < 15; i++)
                    {
                        Keys thisKeyName = (Keys)Enum.Parse(typeof(Keys), dev.layout[0].key[i].name);
                        // The lookup compares the parsed value's ToString with the layout names.
                        var matchedKey = dev.layout[0].key.SingleOrDefault(x => x.name == thisKeyName.ToString());
                        if (matchedKey == null)
                        {
                            keys.Add(new Pixel(0, 0, -1, "none"));
                        }
                        else
                        {
                            KeySquare square = new KeySquare(matchedKey);
                            KeySquare.Coordinate point = square.GetPhysicalCenter(horizontalMultiplier, verticalMultiplier);
                            // KeyID is the strip index i, not the enum value, so strips are
                            // addressed 0 to 14 in layout order.
                            keys.Add(new Pixel(point.X, point.Y, i, matchedKey.name));
                        }
                    }
                }
                else if (dev.Type == DeviceType.HeadsetStand)
                {
                    // Headphone stands are 9 discrete strips (they are handled like they are a "keyboard" by corsair)
                    // Strip ID: 0-8, left to right (Opposite of the order they appear through flipped XML)
                    double horizontalMultiplier = (double)dev.physical.width / dev.logical.width;
                    double verticalMultiplier = (double)dev.physical.height / dev.logical.height;
                    // Uses the same scheme as the mousepad with nine strips: the first nine layout
                    // keys become KeyIDs 0 to 8.
                    for (int i = 0; i < 9; i++)
                    {
                        Keys thisKeyName = (Keys)Enum.Parse(typeof(Keys), dev.layout[0].key[i].name);
                        var matchedKey = dev.layout[0].key.SingleOrDefault(x => x.name == thisKeyName.ToString());
                        if (matchedKey == null)
                        {
                            keys.Add(new Pixel(0, 0, -1, "none"));
                        }
                        else
                        {
                            KeySquare square = new KeySquare(matchedKey);
                            KeySquare.Coordinate point = square.GetPhysicalCenter(horizontalMultiplier, verticalMultiplier);
                            keys.Add(new Pixel(point.X, point.Y, i, matchedKey.name));
                        }
                    }
                }
                // Returns an empty list for device types not handled above.
                return keys;
            }
        }
        /// <summary>
        /// One instance is shared by every device thread. Its fade state is kept per layer, but its
        /// LastCoordinate is not per device.
        /// </summary>
        private Spectrograph Spectrograph = new Spectrograph();

        /// <summary>
        /// No thread starts here; StartThreads must be called after the devices are added.
        /// </summary>
        public Renderer()
        {
            Devices = new List<RenderDevice>();
            Threads = new List<Thread>();
        }

        /// <summary>
        /// The RenderDevice constructor also rewrites the profile's name and points each layer's
        /// Pixels at the computed layout.
        /// </summary>
        public void NewDevice(XmlProfile.ProfileDevice dev, CorsairDevice corsairDev)
        {
            Devices.Add(new RenderDevice(dev, corsairDev));
        }

        /// <summary>
        /// Not used for pacing: each MainLoop thread times its own frames with a stopwatch of its own.
        /// </summary>
        public Stopwatch ThreadTime { get; set; }

        /// <summary>
        /// Blocks the caller, polling every 50 ms until no thread in Threads is alive. Called from
        /// a render thread it would wait on itself forever, so it must be called from outside those
        /// threads.
        /// </summary>
        public void StopThreads()
        {
            Logger.WriteLine(LoggingLevel.Debug, "Asking render threads to stop.");
            // Each MainLoop checks this flag only between frames, so a thread finishes its current
            // Render and sleep before it sees the change.
            Properties.RunRenderer = false;
            while (true)
            {
                bool StillRunning = false;
                foreach (Thread t in Threads)
                {
                    if (t.IsAlive)
                    {
                        StillRunning = true;
                    }
                }
                if (!StillRunning)
                {
                    break;
                }
                Thread.Sleep(50);
            }
            // Clearing only after all threads have ended lets a following StartThreads build a
            // fresh list.
            Threads.Clear();
            Logger.WriteLine(LoggingLevel.Debug, "All render threads have stopped.");
        }

        /// <summary>
        /// Sets the run flag before starting any thread, since MainLoop exits at once while the
        /// flag is false.
        /// </summary>
        public void StartThreads()
        {
            Properties.RunRenderer = true;
            foreach (RenderDevice dev in Devices)
            {
                // The lambda captures the foreach variable, which C# gives a fresh copy per
                // iteration, so each thread renders its own device.
                Threads.Add(new Thread(new ThreadStart(() => MainLoop(dev))));
            }
            // All threads are created before any of them is started.
            foreach (Thread t in Threads)
            {
                t.Start();
            }
        }

        /// <summary>
        /// Runs the per-device frame loop: render, then sleep for the rest of the frame as computed
        /// from how long the render took.
        /// </summary>
        private void MainLoop(RenderDevice dev)
        {
            Stopwatch threadTime = new Stopwatch();
            threadTime.Start();
            while (Properties.ApplicationRunning && Properties.RunRenderer)
            {
                Render(ref dev);
                
                // Math.Max keeps the sleep at 1 ms or more. A computed 0 would only yield, and a
                // computed -1 would mean Timeout.Infinite and block the thread forever.
                Thread.Sleep(Math.Max(1, Properties.Settings.CalculateFrameTime(threadTime.Elapsed.TotalMilliseconds, Properties.Settings.RenderFramerate)));
                // Restarting after the sleep means the next Elapsed covers only the next Render,
                // not the wait.
                threadTime.Restart();
            }
        }

        /// <summary>
        /// Returns false and leaves dev.Rendered unchanged when the profile has no layers.
        /// Otherwise each layer's Rendered is rewritten in place. A Spectrograph effect yields fade
        /// keys that the color animation receives for keyboards, mousepads and headset stands,
        /// while RandomLights draws its own output. Color types not listed below, and device types
        /// other than these four, keep the layer's previous Rendered.
        /// </summary>
        private bool Render(ref RenderDevice dev)
        {
            if (dev.Profile.Layer == null)
            {
                return false;
            }

            if (dev.Profile.Layer.Count == 0)
            {
                return false;
            }

            for (int x = 0; x < dev.Profile.Layer.Count; x++)
            {
                XmlProfile.ProfileDevice.ProfileDeviceLayer layer = dev.Profile.Layer[x];
                List<FadeKey> s = null;
                bool drawn = false;

                switch (layer.Effect.Type)
                {
                    case LayerEffect.Spectrograph:
                        // The shared Spectrograph returns null when no audio frame is ready, and
                        // the animations then receive null in place of fade keys.
                        s = Spectrograph.ProcessFftData(ref layer, dev.Device.physical.width, dev.Device.physical.height, dev.Device.Name);
                        break;
                    case LayerEffect.RandomLights:
                        // The RandomLights state is created on first use and then kept on the
                        // layer's effect, so its animation continues across frames.
                        if (dev.Profile.Layer[x].Effect.RandomLights == null)
                        {
                            dev.Profile.Layer[x].Effect.RandomLights = new RandomLights();
                        }
                        dev.Profile.Layer[x].Rendered = dev.Profile.Layer[x].Effect.RandomLights.Render(ref layer);
                        // Marking the layer as drawn skips the color switch, so a color animation
                        // never overwrites the RandomLights output.
                        drawn = true;
                        break;
                }

                if (!drawn) {
                    // These three types have positioned pixels, so they get the spectrograph's
                    // fade keys.
                    if (dev.Device.Type == DeviceType.Keyboard || dev.Device.Type == DeviceType.Mousepad || dev.Device.Type == DeviceType.HeadsetStand)
                    {
                        switch (layer.Color.Type)
                        {
                            case LayerColor.Breathe:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Breathe(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Cycle:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.SpectrumCycle(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Gradient:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Gradient(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Rainbow:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Rainbow(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Solid:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Solid(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Spiral:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Spiral(ref layer, dev.Device, s);
                                break;
                            case LayerColor.Swipe:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Swipe(ref layer, dev.Device, s);
                                break;

                            case LayerColor.Unknown:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Blank(ref layer, dev.Device, s);
                                break;
                            case LayerColor.WindowsAccent:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.WindowsAccent(ref layer, dev.Device, s);
                                break;
                        }

                    }
                    else if (dev.Device.Type == DeviceType.Mouse)
                    {
                        // Mouse layers use the same animations but always pass null in place of
                        // fade keys, even under a Spectrograph effect.
                        switch (layer.Color.Type)
                        {
                            case LayerColor.Breathe:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Breathe(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Cycle:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.SpectrumCycle(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Gradient:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Gradient(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Rainbow:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Rainbow(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Solid:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Solid(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Spiral:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Spiral(ref layer, dev.Device, null);
                                break;
                            case LayerColor.Swipe:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Swipe(ref layer, dev.Device, null);
                                break;

                            case LayerColor.Unknown:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.Blank(ref layer, dev.Device, null);
                                break;
                            case LayerColor.WindowsAccent:
                                dev.Profile.Layer[x].Rendered = Animations.Generic.WindowsAccent(ref layer, dev.Device, null);
                                break;
                        }
                    }
                }
            }

            // Merging runs after every layer is updated, so the device output reflects this
            // frame's layers.
            MergeLayers(dev);

            // Only the device selected in the UI is previewed, and only while the setting is on.
            if (Properties.SelectedDeviceName == dev.Device.Name && Properties.Settings.EnableLivePreview)
            {
                ShowLivePreview(dev);
            }

            return true;
        }

        /// <summary>
        /// Kept apart from Render, so the render loop compiles where WPF can't be loaded.
        /// </summary>
        private void ShowLivePreview(RenderDevice dev)
        {
            // InvokeAsync queues the update on the UI thread and returns at once, so the render
            // thread never waits for the window. By the time the update runs, the render thread
            // may already be on its next frame.
            Properties.AppMainWindow.Dispatcher.InvokeAsync(() => { Properties.AppMainWindow.LiveUpdate(dev); });
        }

        /// <summary>
        /// Responsible for merging layers together onto one render device.
        /// </summary>
        private bool MergeLayers(RenderDevice dev)
        {
            if (dev.Profile.Layer == null)
            {
                return false;
            }

            if (dev.Profile.Layer.Count == 0)
            {
                return false;
            }

            // Layer 0 fixes the order and KeyIDs of the output. Each later layer is blended onto
            // the entry with the same KeyID, and a pixel whose KeyID is missing from layer 0 is
            // dropped. FindIndex returns the first match, so with several -1 placeholders only the
            // first one is blended.
            List<Pixel> merged = new List<Pixel>();
            for (int layerNumber = 0; layerNumber < dev.Profile.Layer.Count; layerNumber++)
            {
                foreach (Pixel p in dev.Profile.Layer[layerNumber].Rendered)
                {
                    if (layerNumber == 0)
                    {
                        merged.Add(p);
                    }
                    else
                    {
                        int currentOnLowerLayerIndex = merged.FindIndex(x => x.KeyID == p.KeyID);
                        if (currentOnLowerLayerIndex != -1)
                        {
                            // The accumulated lower layers are the first operand of Blend.Add,
                            // which places them over the higher layer, so where the lower pixel is
                            // fully opaque the higher one does not show.
                            merged[currentOnLowerLayerIndex] = Blend.Add(merged[currentOnLowerLayerIndex], p);
                        }
                    }
                }
            }
            // A new list replaces dev.Rendered in one assignment, and the previous list is left
            // untouched for anyone still reading it.
            dev.Rendered = merged;
            return true;

        }

        /// <summary>
        /// Times one light. Set starts the timer, AnimationFinished turns true once more than
        /// FadeTime ms have passed, and Alpha scales a starting alpha down linearly over that time.
        /// </summary>
        public class FadeKey
        {
            public int Key;
            public int FadeTime;
            private DateTime StartingTime;
            public bool AnimationFinished
            {
                get
                {
                    if ((DateTime.Now - StartingTime).TotalMilliseconds > FadeTime)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Assigning any value restarts the timer, which lets an object initializer start it,
            /// as in NewSet = true.
            /// </summary>
            public bool NewSet
            {
                set { Set(); }
            }

            public void Set()
            {
                StartingTime = DateTime.Now;
            }

            public byte Alpha(byte StartingAlpha)
            {
                TimeSpan TimePassed = DateTime.Now - StartingTime;
                if (TimePassed.TotalMilliseconds > FadeTime)
                {
                    return 0;
                }
                else
                {
                    // For example, FadeTime 300, 150 ms passed and StartingAlpha 200 give (1 -
                    // 0.5) * 200 = 100.
                    return (byte)((1 - (TimePassed.TotalMilliseconds / FadeTime)) * StartingAlpha);
                }
            }
        }

        /// <summary>
        /// Holds StartColor for SolidTime ms, then blends to EndColor over FadeTime ms and stays at
        /// EndColor afterwards. AnimationFinished becomes true at the end of both phases.
        /// </summary>
        public class RandomLightsKey
        {
            public int Key;
            public int FadeTime;
            public int SolidTime;
            public System.Windows.Media.Color StartColor;
            public System.Windows.Media.Color EndColor;
            private DateTime StartingTime;
            public bool AnimationFinished
            {
                get
                {
                    if (DateTime.Now >= StartingTime.AddMilliseconds(SolidTime).AddMilliseconds(FadeTime))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public bool NewSet
            {
                set { Set(); }
            }

            public void Set()
            {
                StartingTime = DateTime.Now;
            }

            /// <summary>
            /// Sets every timing and color value and restarts the clock in one call, so both phases
            /// are measured from now.
            /// </summary>
            public void Set(int solidTime, int fadeTime, System.Windows.Media.Color startColor, System.Windows.Media.Color endColor)
            {
                SolidTime = solidTime;
                FadeTime = fadeTime;
                StartColor = startColor;
                EndColor = endColor;
                StartingTime = DateTime.Now;
            }

            public Pixel.LColor CurrentColor
            {
                get
                {
                    TimeSpan passed = DateTime.Now - StartingTime;
                    if (passed.TotalMilliseconds <= SolidTime)
                    {
                        // Solid color phase
                        return new Pixel.LColor(StartColor);
                    } else if (passed.TotalMilliseconds <= (SolidTime + FadeTime))
                    {
                        // Color is fading to another color
                        Pixel.LColor lc = new Pixel.LColor(StartColor);
                        Pixel.LColor lc2 = new Pixel.LColor(EndColor);

                        // For example, SolidTime 1000, FadeTime 500 and 1250 ms passed give 0.5. A
                        // red of 255 fading to 0 then becomes (byte)(255 - 255 * 0.5) = 127, since
                        // the cast drops the fraction.
                        double percentFaded = (passed.TotalMilliseconds - SolidTime) / FadeTime;
                        return new Pixel.LColor(
                            (byte)(lc.Alpha - (lc.Alpha - lc2.Alpha) * percentFaded),
                            (byte)(lc.Red - (lc.Red - lc2.Red) * percentFaded),
                            (byte)(lc.Green - (lc.Green - lc2.Green) * percentFaded),
                            (byte)(lc.Blue - (lc.Blue - lc2.Blue) * percentFaded)
                            );
                    } else
                    {
                        // Animation is done, return final color
                        return new Pixel.LColor(EndColor);
                    }
                }
            }
        }

        public static class Blend
        {
            /// <summary>
            /// Moves a toward b by the share of a that is transparent. An a with alpha 255 comes
            /// back unchanged, and an a with alpha 0 takes b's value in every channel. Position,
            /// KeyID and name come from a.
            /// </summary>
            public static Pixel Multiply(Pixel a, Pixel b)
            {
                double percentage = 1.0 - (a.Color.Alpha / 255d);
                return new Pixel(a.X, a.Y,
                    (byte)(a.Color.Alpha - ((a.Color.Alpha - b.Color.Alpha) * percentage)),
                    (byte)(a.Color.Red - ((a.Color.Red - b.Color.Red) * percentage)),
                    (byte)(a.Color.Green - ((a.Color.Green - b.Color.Green) * percentage)),
                    (byte)(a.Color.Blue - ((a.Color.Blue - b.Color.Blue) * percentage)),
                    a.KeyID,
                    a.Name
                    );
            }

            public static Pixel Add(Pixel a, Pixel b)
            {
                // Applies the over formula with a on top. Alpha 128 over 255 gives 0.502 + 1 *
                // 0.498 = 1.0, and each channel is a's share plus b's remaining share, divided by
                // the new alpha.
                double alpha1 = a.Color.Alpha / 255d;
                double alpha2 = b.Color.Alpha / 255d;
                double alphaNew = alpha1 + alpha2 * (1 - alpha1);
                byte redNew = (byte)((a.Color.Red * alpha1 + b.Color.Red * alpha2 * (1 - alpha1)) / alphaNew);
                byte greenNew = (byte)((a.Color.Green * alpha1 + b.Color.Green * alpha2 * (1 - alpha1)) / alphaNew);
                byte blueNew = (byte)((a.Color.Blue * alpha1 + b.Color.Blue * alpha2 * (1 - alpha1)) / alphaNew);

                // X comes from a and Y from b, while KeyID and name come from a.
                return new Pixel(a.X, b.Y,
                    (byte)(alphaNew * 255),
                    redNew,
                    greenNew,
                    blueNew,
                    a.KeyID,
                    a.Name
                    );
            }
        }
    }
}
