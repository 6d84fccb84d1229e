/*
 * Loads, saves and creates color themes stored as XML. LoadTheme and the XmlTheme overload of
 * SaveTheme use XmlSerializer over an XmlTheme object, while the string overload writes raw text
 * to a path as given. NewDefaultTheme builds the built-in theme in memory, so a caller can save it
 * with SaveTheme and later read it back with LoadTheme. Missing files and write failures are
 * logged rather than thrown, but a load that fails while parsing is not caught here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Xml.Serialization;

namespace Peripheral_FX.Styles
{
    public static class Themes
    {
        /// <summary>
        /// Returns the deserialized theme, or null when the file does not exist. Malformed XML
        /// makes Deserialize throw, and that exception reaches the caller because only the
        /// missing-file case is handled here.
        /// </summary>
        public static XmlTheme LoadTheme(string path)
        {
            Logger.WriteLine(LoggingLevel.Debug, "Loading theme " + path);
            // File.Exists also returns false for a null or invalid path, or one the process cannot
            // check, so those cases log the same not-found message and return null.
            if (File.Exists(path))
            {
                // The stream is closed even when Deserialize throws.
                using (FileStream myFileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // A serializer is built on each call. Reading and writing use the same
                    // XmlTheme type, so a saved theme loads back into the same shape.
                    XmlSerializer serializer = new XmlSerializer(typeof(XmlTheme));
                    return (XmlTheme)serializer.Deserialize(myFileStream);
                }
            }
            else
            {
                Logger.WriteLine(LoggingLevel.Error, "Could not find the theme file.");
                return null;
            }
        }

        /// <summary>
        /// Takes a theme name, not a path: the name Dark is written into the base directory's
        /// Themes folder as Dark.xml. The folder is not created here, so when it is missing the
        /// stream constructor throws and the error is only logged.
        /// </summary>
        public static void SaveTheme(string name, XmlTheme themeData)
        {
            Logger.WriteLine(LoggingLevel.Debug, "Saving theme " + name);

            // The name is joined as given, so characters that are invalid in a file name make the
            // stream constructor throw, which the catch below logs.
            string path = AppDomain.CurrentDomain.BaseDirectory + "Themes\\" + name +".xml";
            XmlSerializer serializer = new XmlSerializer(typeof(XmlTheme));
            try
            {
                // FileMode.Create truncates an existing file, so a shorter theme leaves no
                // trailing bytes from the old one.
                using (FileStream myFileStream = new FileStream(path, FileMode.Create))
                {
                    serializer.Serialize(myFileStream, themeData);
                }
            }
            catch (Exception e)
            {
                // The failure is only logged and the method returns normally, so callers cannot
                // tell whether the file was written.
                Logger.WriteLine(LoggingLevel.Error, "Failed to save the theme " + name + " to " + path + ".");
                Logger.WriteLine(LoggingLevel.Error, "  Error: " + e.Message);
            }
        }

        // Used to create a new file with some XML data.
        public static void SaveTheme(string path, string themeData)
        {
            // Unlike the overload above, the first argument here is a full file path, and the text
            // is written as given without being checked as XML. Which overload runs is decided by
            // the type of the second argument.
            Logger.WriteLine(LoggingLevel.Debug, "Creating theme " + path);

            try
            {
                // WriteAllText creates the file if it is missing and replaces it if it exists, so
                // the file always holds one XML document.
                File.WriteAllText(path, themeData);
            }
            catch (Exception e)
            {
                // As with the other overload, errors are logged and not passed on, so a failed
                // write looks the same to the caller as a successful one.
                Logger.WriteLine(LoggingLevel.Error, "Failed to create the theme " + path + ".");
                Logger.WriteLine(LoggingLevel.Error, "  Error: " + e.Message);
            }
        }

        /// <summary>
        /// Returns a new theme object on each call, so callers may change it freely. The name is
        /// compared exactly and case-sensitively, and only Dark is built.
        /// </summary>
        public static XmlTheme NewDefaultTheme(string ThemeName)
        {
            if (ThemeName == "Dark")
            {
                // Each entry pairs a dotted key, made of a control name, a part and sometimes a
                // state such as Hover or Disabled, with an eight-digit hex color string; every
                // value in this set begins with FF.
                return new XmlTheme()
                {
                    Color = new List<XmlTheme.ThemeColor>()
                    {
                        new XmlTheme.ThemeColor()
                        {
                            // Entries are listed alphabetically by key, which makes a missing or
                            // repeated key easy to spot; nothing here prevents two entries from
                            // sharing a key.
                            Key = "Button.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Button.Background.Hover",
                            Value = "#FF606062"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Button.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Button.Border.Hover",
                            Value = "#FF909092"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Button.Path",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Button.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ButtonSpinner.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ButtonSpinner.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ButtonSpinner.Path",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ByteUpDown.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ByteUpDown.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ByteUpDown.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "CheckBox.Path.Checked",
                            Value = "#FF30FF30"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "CheckBox.Path.Unchecked",
                            Value = "#FFFF3030"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "CheckBox.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "CheckBox.Text.Disabled",
                            Value = "#FF303030"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ColorCanvas.Background",
                            Value = "#FF2D2D30"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ColorCanvas.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ColorCanvas.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ComboBox.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ComboBox.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ComboBox.Button",
                            Value = "#FF707072"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ComboBox.Path",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ComboBox.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Background.Disabled",
                            Value = "#FF202021"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Border.Disabled",
                            Value = "#FFADB2B5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "DoubleUpDown.Text.Disabled",
                            Value = "#FF838383"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "IntegerUpDown.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "IntegerUpDown.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "IntegerUpDown.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Label.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Label.Text.Error",
                            Value = "#FFFF0000"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Label.Text.Notice",
                            Value = "#FFFFA500"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ListBox.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ListBox.Border",
                            Value = "#FF707072"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ListItem.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ScrollBar.Grip",
                            Value = "#FFD0D0D2"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ScrollBar.Grip.Disabled",
                            Value = "#FF606062"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ScrollBar.Track",
                            Value = "#FFEEEEF0"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ScrollBar.Track.Disabled",
                            Value = "#FF505052"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "TextBox.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "TextBox.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "TextBox.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "TextOnlyButton.Text",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ToggleSwitch.Background",
                            Value = "#FF4D4D50"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ToggleSwitch.Border",
                            Value = "#FF404040"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ToggleSwitch.Foreground",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ToggleSwitch.Thumb.Background",
                            Value = "#FF707072"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "ToggleSwitch.Thumb.Border",
                            Value = "#FF58585A"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.Background",
                            Value = "#FF2D2D30"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.Border",
                            Value = "#FFFF0080"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.ControlBox.Button.Hover",
                            Value = "#FF606062"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.ControlBox.Button.Path",
                            Value = "#FFF4F4F5"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.ControlBox.Button.Pressed",
                            Value = "#FF202022"
                        },
                        new XmlTheme.ThemeColor()
                        {
                            Key = "Window.Text",
                            Value = "#FFF4F4F5"
                        }
                    }
                };
            }

            // Any other name, including null or a different casing of Dark, yields null, so
            // callers must check the result before saving or applying it.
            return null;
        }
    }
}
