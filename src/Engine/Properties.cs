/*
 * Holds the program-wide state as static properties: the main window, the settings, the device,
 * audio, render and profile services, the run flags and the current selection. Static initialisers
 * run in declaration order on first access to the class, so Settings is read from settings.xml
 * before the services are constructed. LoadSettings falls back to built-in defaults on any
 * failure, and SaveSettings overwrites the file and only logs errors.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Peripheral_FX.DeviceManager;
using Peripheral_FX.DeviceManager.HidDevices;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// The program's shared state and services.
    /// </summary>
    public static class Properties
    {
        public static MainWindow AppMainWindow { get; set; }

        /// <summary>
        /// Loaded from settings.xml in the program folder; SaveSettings writes it back.
        /// </summary>
        public static XmlSettings Settings { get; set; } = LoadSettings();

        public static HidDeviceList HidDevices { get; set; } = new HidDeviceList();
        public static DeviceDefinitions Devices { get; set; } = new DeviceDefinitions();
        public static DeviceOutput DeviceOutput { get; set; } = new DeviceOutput();
        public static Audio Audio { get; set; } = new Audio();
        public static Renderer Renderer { get; set; } = new Renderer();
        public static Profile CurrentProfile { get; set; } = new Profile();
        public static Performance Performance { get; set; } = new Performance();

        /// <summary>
        /// True while the program runs; the render and output loops stop when it turns false.
        /// </summary>
        public static bool ApplicationRunning { get; set; } = true;
        public static bool RunRenderer { get; set; }

        public static string SelectedDeviceName { get; set; }
        public static int SelectedDeviceId { get; set; }
        public static bool DebugInfoVisible { get; set; }
        public static bool DeviceSelectionSelectWholeKey { get; set; }

        private static string SettingsPath
        {
            // Built from the program's base directory rather than the working directory, so the
            // same file is used however the program is started.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"); }
        }

        private static XmlSettings LoadSettings()
        {
            try
            {
                // A missing file throws here and is caught below, so a first run starts with the
                // defaults.
                using (FileStream stream = new FileStream(SettingsPath, FileMode.Open, FileAccess.Read))
                {
                    // A file that is not valid XmlSettings also ends in the catch and gets the
                    // defaults rather than partial settings.
                    return (XmlSettings)new XmlSerializer(typeof(XmlSettings)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LoggingLevel.Error, "Failed to load the settings from " + SettingsPath + ": " + e.Message);
                // Zero frame rates would make the loops sleep for weeks, and a zero size hides the window.
                return new XmlSettings() { RenderFramerate = 30, OutputFramerate = 30, FftSize = 1024, WindowWidth = 1280, WindowHeight = 720, LastTheme = "Dark" };
            }
        }

        public static void SaveSettings()
        {
            try
            {
                // FileMode.Create empties an existing file before the new settings are written.
                using (FileStream stream = new FileStream(SettingsPath, FileMode.Create))
                {
                    new XmlSerializer(typeof(XmlSettings)).Serialize(stream, Settings);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, and the method returns nothing, so callers cannot tell
                // whether the save succeeded.
                Logger.WriteLine(LoggingLevel.Error, "Failed to save the settings to " + SettingsPath + ": " + e.Message);
            }
        }
    }
}
