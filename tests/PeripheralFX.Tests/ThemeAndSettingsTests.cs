/*
 * Tests theme storage, the settings file and two small helpers through their public entry points.
 * The theme tests write XML under the test program's base directory and read it back. They expect
 * null, not an exception, for an unknown theme name or a missing file. The settings test changes
 * the shared Properties.Settings object and the settings.xml beside the binaries, then restores
 * both.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Peripheral_FX;
using Peripheral_FX.Engine;
using Peripheral_FX.Styles;
using Peripheral_FX.Updater;
using Xunit;

namespace PeripheralFX.Tests
{
    public class ThemeAndSettingsTests
    {
        [Fact]
        public void DefaultThemeIsSavedAndLoadsBack()
        {
            // The load below builds its path from this folder, so the folder must exist before
            // saving.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes"));
            XmlTheme dark = Themes.NewDefaultTheme("Dark");

            Themes.SaveTheme("TestDark", dark);
            XmlTheme loaded = Themes.LoadTheme(AppDomain.CurrentDomain.BaseDirectory + "Themes\\" + "TestDark" + ".xml");

            Assert.Equal(dark.Color.Count, loaded.Color.Count);
            Assert.Contains(loaded.Color, c => c.Key == "Window.Background" && c.Value == "#FF2D2D30");
        }

        [Fact]
        public void ANewThemeSavedTwiceUnderOneNameLoadsWithItsColours()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestTwice.xml");
            // This overload takes a full path and raw XML; saving twice checks that an existing
            // file is replaced and still loads.
            string data = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Theme><Color Key=\"Window.Background\">#FF2D2D30</Color></Theme>";

            Themes.SaveTheme(path, data);
            Themes.SaveTheme(path, data);
            XmlTheme loaded = Themes.LoadTheme(path);

            Assert.Contains(loaded.Color, c => c.Key == "Window.Background" && c.Value == "#FF2D2D30");
        }

        [Fact]
        public void OnlyTheDarkThemeIsBuiltInAndAMissingThemeIsNull()
        {
            Assert.Null(Themes.NewDefaultTheme("Light"));
            Assert.Null(Themes.LoadTheme(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes", "Missing.xml")));
        }

        [Fact]
        public void SettingsLoadFromTheProgramFolderAndSaveBack()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
            // The shipped text is kept so the finally block can restore it, since SaveSettings
            // overwrites this file.
            string shipped = File.ReadAllText(path);
            // 1024 is the value expected from the shipped settings.xml.
            Assert.Equal(1024, Properties.Settings.FftSize);
            try
            {
                Properties.Settings.LastProfile = "Evening";
                Properties.SaveSettings();

                XmlSettings saved;
                using (FileStream stream = File.OpenRead(path))
                    saved = (XmlSettings)new XmlSerializer(typeof(XmlSettings)).Deserialize(stream);
                Assert.Equal("Evening", saved.LastProfile);
                Assert.Equal(Properties.Settings.RenderFramerate, saved.RenderFramerate);
            }
            finally
            {
                // Settings is shared static state, so the changed profile is cleared for later
                // tests.
                Properties.Settings.LastProfile = "";
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void FrameTimeIsWhatIsLeftOfTheFrameBudget()
        {
            // 11 fits a 60 fps budget of 1000/60 truncated to 16 ms, minus 5 ms spent; 50 ms
            // overruns that budget, so the result goes negative.
            Assert.Equal(11, Properties.Settings.CalculateFrameTime(5, 60));
            Assert.True(Properties.Settings.CalculateFrameTime(50, 60) < 0);
        }

        [Fact]
        public void UpdateCheckThatCannotReadTheVersionGivesNullAndWhy()
        {
            // Here no version can be read, so the nullable result is null and message says why.
            bool? result = new Checker().CheckVersions(out string versionMessage, out string message);

            Assert.Null(result);
            Assert.StartsWith("Failed to", message);
        }
    }
}
