/*
 * Holds the data that Profile.LoadProfile reads from a profile file and SaveProfile writes back.
 * Each device entry is matched by Name against the connected devices when the renderer is rebuilt.
 * Members marked XmlIgnore (a layer's Pixels and Rendered lists and the effect's RandomLights)
 * exist only while the program runs and are not saved. Settings missing from a file keep the
 * initial values given here, because XmlSerializer builds each object with these initializers
 * before filling in what the file holds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// A profile file: per device, its layers, each with an effect and a colour animation. Public
    /// get/set properties, so XmlSerializer and WPF bindings both use them. The initial values are
    /// the defaults of a new layer, under which every animation and the spectrograph compute.
    /// </summary>
    [XmlRoot("Profile")]
    public class XmlProfile
    {
        /// <summary>
        /// Written as repeated Device elements directly under the root, with no wrapper.
        /// Profile.AddDevice appends to this list, and BuildRenderer walks it in order, skipping
        /// entries that match no connected device.
        /// </summary>
        [XmlElement("Device")]
        public List<ProfileDevice> Device { get; set; } = new List<ProfileDevice>();

        public class ProfileDevice
        {
            /// <summary>
            /// Compared with ==, so it must match a connected device's Name exactly, including
            /// case, or the device is skipped with a warning.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Observable, so the layer list follows adds, deletes and drag moves.
            /// </summary>
            [XmlElement("Layer")]
            public ObservableCollection<ProfileDeviceLayer> Layer { get; set; } = new ObservableCollection<ProfileDeviceLayer>();

            /// <summary>
            /// Pixels has no initial value, so a layer read from a file has null Pixels until
            /// something assigns it. Profile.AddLayer sets Pixels at creation.
            /// </summary>
            public class ProfileDeviceLayer
            {
                /// <summary>
                /// Profile.AddLayer names a new layer "Layer N", where N is one more than the layer
                /// count before the add. For example, with two layers, the next is named "Layer 3".
                /// </summary>
                public string Name { get; set; }
                public ProfileDeviceLayerEffect Effect { get; set; } = new ProfileDeviceLayerEffect();
                public ProfileDeviceLayerColor Color { get; set; } = new ProfileDeviceLayerColor();

                /// <summary>
                /// The device's key pixels, shared by every layer of the device.
                /// </summary>
                [XmlIgnore]
                public List<Pixel> Pixels { get; set; }

                /// <summary>
                /// This layer's last frame.
                /// </summary>
                [XmlIgnore]
                public List<Pixel> Rendered { get; set; } = new List<Pixel>();

                public class ProfileDeviceLayerEffect
                {
                    /// <summary>
                    /// Saved by enum name. A name the enum lacks makes deserialization throw, so
                    /// LoadProfile returns false and keeps the current profile.
                    /// </summary>
                    public LayerEffect Type { get; set; } = LayerEffect.Fill;
                    public int[] SelectedKeys { get; set; } = new int[0];

                    /// <summary>
                    /// Not saved, and it has no initializer, so it is null after a load or for a
                    /// new layer.
                    /// </summary>
                    [XmlIgnore]
                    public RandomLights RandomLights { get; set; }

                    public int SpectroBinsPerPoint { get; set; } = 1;
                    public int SpectroDecibelRangeLow { get; set; } = -90;
                    public int SpectroDecibelRangeHigh { get; set; } = 0;
                    public int SpectroFrequencyRangeLow { get; set; } = 20;
                    public int SpectroFrequencyRangeHigh { get; set; } = 20000;
                    public bool SpectroLogarithmicVolume { get; set; }
                    public bool SpectroLogarithmicFrequency { get; set; }
                    public bool SpectroBoostHigherFrequencies { get; set; }
                    public int SpectroBoostAmount { get; set; } = 10;
                    public bool SpectroFadeAway { get; set; } = true;
                    public int SpectroFadeAwayTime { get; set; } = 300;
                    public double SpectroSlope { get; set; } = 0.5;
                }

                /// <summary>
                /// Colours are "#AARRGGBB" strings.
                /// </summary>
                public class ProfileDeviceLayerColor
                {
                    public LayerColor Type { get; set; } = LayerColor.Solid;
                    public string Color { get; set; } = "#FFFFFFFF";
                    public string Color2 { get; set; } = "#FF0000FF";
                    /// <summary>
                    /// Direction, Center and SStyle are plain strings, so a file can hold any text
                    /// here and nothing in this class checks it.
                    /// </summary>
                    public string Direction { get; set; } = "Right";
                    public string Center { get; set; } = "Device";
                    public int Duration { get; set; } = 3000;
                    /// <summary>
                    /// As a byte it can only hold 0 to 255.
                    /// </summary>
                    public byte Opacity { get; set; } = 255;

                    public string BColor1 { get; set; } = "#FFFFFFFF";
                    public string BColor2 { get; set; } = "#00000000";
                    public int BDuration1 { get; set; } = 1000;
                    public int BDurationT { get; set; } = 500;
                    public int BDuration2 { get; set; } = 1000;

                    public string SColor1 { get; set; } = "#FF0000FF";
                    public string SColor2 { get; set; } = "#FFFF0000";
                    public string SColorB { get; set; } = "#FFFFFFFF";
                    public int SDuration { get; set; } = 1000;
                    public int SDelay { get; set; } = 500;
                    public string SStyle { get; set; } = "Bounce";
                    public int SBarWidth { get; set; } = 20;
                    public int SEdgeWidth { get; set; } = 30;

                    public bool RLStartColorSet { get; set; } = true;
                    public string RLStartColor { get; set; } = "#FFFFFFFF";
                    /// <summary>
                    /// These Lower and Upper strings start null. XmlSerializer leaves null elements
                    /// out of the saved file, and they come back null on load.
                    /// </summary>
                    public string RLStartColorLower { get; set; }
                    public string RLStartColorUpper { get; set; }
                    public bool RLEndColorSet { get; set; } = true;
                    public string RLEndColor { get; set; } = "#00000000";
                    public string RLEndColorLower { get; set; }
                    public string RLEndColorUpper { get; set; }
                    public int RLSolidTime { get; set; } = 500;
                    public int RLFadeTime { get; set; } = 1000;
                    public int RLLightFrame { get; set; } = 5;
                }
            }
        }
    }
}
