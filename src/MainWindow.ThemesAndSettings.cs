/*
 * Runs the window's theme editor and its settings panel. Theme colours live in SolidColorBrush
 * resources named after each theme key plus ".Brush". The editor shows one label and one colour
 * picker per key, bound to those brushes; a theme file in the Themes folder next to the executable
 * is copied into the brushes on double-click, and the brushes are written back on save. The
 * settings handlers copy box states into Settings, restart audio when the device changes and write
 * or remove a start-up registry value. Lock and idle profile switching share
 * ProfileBeforeLockSwitch and ProfileBeforeIdleSwitch: the lock switch clears the idle record, and
 * the idle loop acts only while no lock record is held.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using NAudio.CoreAudioApi;
using Peripheral_FX.Engine;
using static Peripheral_FX.Engine.Properties;
using Peripheral_FX.Windows;
using Peripheral_FX.Styles;
using MessageBox = System.Windows.MessageBox;

namespace Peripheral_FX
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pairs a theme key, as written in a theme file's Key attribute, with the resource key of
        /// the brush that shows it.
        /// </summary>
        public class ThemeControl
        {
            public string Name { get; set; }
            public string BrushName { get; set; }
            
            public ThemeControl(string name)
            {
                Name = name;
                // The brush key is the theme key with ".Brush" appended, so "Button.Text" maps to
                // the resource "Button.Text.Brush"; FindResource must be able to find a
                // SolidColorBrush under that key.
                BrushName = name + ".Brush";
            }
        }
        
        /// <summary>
        /// Stays null until the theme editor is first opened, and is rebuilt each time it opens.
        /// Saving and loading a theme both read it, so they depend on the editor having been
        /// opened.
        /// </summary>
        List<ThemeControl> ThemeControls;
        
        #region Initialization Functions
        /// <summary>
        /// Toggles the editor panel. Opening it rebuilds the key list and the whole grid of labels
        /// and pickers. Closing it only hides the panel, so the brushes keep whatever colours they
        /// were given.
        /// </summary>
        private void OpenThemeEditor_Click(object sender, RoutedEventArgs e)
        {
            if (ThemeEditorGrid.Visibility == Visibility.Collapsed)
            {
                // The window grows by the same 500 units that column 2 is given, so the existing
                // columns keep their size. The close branch takes both back.
                Width += 500d;
                ThemeEditorGrid.Visibility = Visibility.Visible;
                MainGrid.ColumnDefinitions[2].Width = new GridLength(500d);
                // Refreshes the theme list from disk on every opening, so files added or removed
                // outside the program show up.
                LoadThemeList();
                // Theme Editor Code
                ThemeControls = new List<ThemeControl>(){
                    new ThemeControl("Button.Background"),
                    new ThemeControl("Button.Background.Disabled"),
                    new ThemeControl("Button.Background.Hover"),
                    new ThemeControl("Button.Border"),
                    new ThemeControl("Button.Border.Disabled"),
                    new ThemeControl("Button.Border.Hover"),
                    new ThemeControl("Button.Path"),
                    new ThemeControl("Button.Path.Disabled"),
                    new ThemeControl("Button.Text"),
                    new ThemeControl("Button.Text.Disabled"),
                    new ThemeControl("ButtonSpinner.Background"),
                    new ThemeControl("ButtonSpinner.Border"),
                    new ThemeControl("ButtonSpinner.Path"),
                    new ThemeControl("ByteUpDown.Background"),
                    new ThemeControl("ByteUpDown.Background.Disabled"),
                    new ThemeControl("ByteUpDown.Border"),
                    new ThemeControl("ByteUpDown.Border.Disabled"),
                    new ThemeControl("ByteUpDown.Text"),
                    new ThemeControl("ByteUpDown.Text.Disabled"),
                    new ThemeControl("CheckBox.Path.Checked"),
                    new ThemeControl("CheckBox.Path.Unchecked"),
                    new ThemeControl("CheckBox.Text"),
                    new ThemeControl("CheckBox.Text.Disabled"),
                    new ThemeControl("ColorCanvas.Background"),
                    new ThemeControl("ColorCanvas.Border"),
                    new ThemeControl("ColorCanvas.Text"),
                    new ThemeControl("ComboBox.Background"),
                    new ThemeControl("ComboBox.Border"),
                    new ThemeControl("ComboBox.Button"),
                    new ThemeControl("ComboBox.Path"),
                    new ThemeControl("ComboBox.Text"),
                    new ThemeControl("DoubleUpDown.Background"),
                    new ThemeControl("DoubleUpDown.Background.Disabled"),
                    new ThemeControl("DoubleUpDown.Border"),
                    new ThemeControl("DoubleUpDown.Border.Disabled"),
                    new ThemeControl("DoubleUpDown.Text"),
                    new ThemeControl("DoubleUpDown.Text.Disabled"),
                    new ThemeControl("IntegerUpDown.Background"),
                    new ThemeControl("IntegerUpDown.Background.Disabled"),
                    new ThemeControl("IntegerUpDown.Border"),
                    new ThemeControl("IntegerUpDown.Border.Disabled"),
                    new ThemeControl("IntegerUpDown.Text"),
                    new ThemeControl("IntegerUpDown.Text.Disabled"),
                    new ThemeControl("Label.Text"),
                    new ThemeControl("Label.Text.Error"),
                    new ThemeControl("Label.Text.Notice"),
                    new ThemeControl("ListBox.Background"),
                    new ThemeControl("ListBox.Background.Disabled"),
                    new ThemeControl("ListBox.Border"),
                    new ThemeControl("ListBox.Border.Disabled"),
                    new ThemeControl("ListItem.Text"),
                    new ThemeControl("ScrollBar.Grip"),
                    new ThemeControl("ScrollBar.Grip.Disabled"),
                    new ThemeControl("ScrollBar.Track"),
                    new ThemeControl("ScrollBar.Track.Disabled"),
                    new ThemeControl("TextBox.Background"),
                    new ThemeControl("TextBox.Border"),
                    new ThemeControl("TextBox.Text"),
                    new ThemeControl("TextOnlyButton.Text"),
                    new ThemeControl("ToggleSwitch.Background"),
                    new ThemeControl("ToggleSwitch.Border"),
                    new ThemeControl("ToggleSwitch.Foreground"),
                    new ThemeControl("ToggleSwitch.Thumb.Background"),
                    new ThemeControl("ToggleSwitch.Thumb.Border"),
                    new ThemeControl("Window.Background"),
                    new ThemeControl("Window.Border"),
                    new ThemeControl("Window.ControlBox.Button.Hover"),
                    new ThemeControl("Window.ControlBox.Button.Path"),
                    new ThemeControl("Window.ControlBox.Button.Pressed"),
                    new ThemeControl("Window.Text")
                };
                // Clearing first keeps a reopened editor from stacking a second set of rows on the
                // first.
                ThemeEditorControlsGrid.Children.Clear();
                for (int i = 0; i < ThemeControls.Count; i++)
                {
                    // All rows share one grid row and are placed by top margin, 30 units apart.
                    // For i = 2 the label sits at 71 and the picker at 73, so each picker is 2
                    // units lower than its label. The 70 keys reach a label margin of 2081.
                    Label newTELabel = new Label()
                    {
                        Style = (Style)FindResource("TELabel"),
                        Content = ThemeControls[i].Name,
                        Margin = new Thickness(0, (i * 30) + 11, 0, 0)
                    };
                    Grid.SetColumn(newTELabel, 0);
                    ThemeEditorControlsGrid.Children.Add(newTELabel);
                    ColorPicker newTEColorPicker = new ColorPicker()
                    {
                        Style = (Style)FindResource("TECP"),
                        Margin = new Thickness(0, (i * 30) + 13, 0, 0)
                    };
                    Grid.SetColumn(newTEColorPicker, 1);
                    // The picker's SelectedColor is bound to the Color property of the brush
                    // resource itself. ControlsToTheme later reads the colours from the brushes,
                    // not from the pickers.
                    newTEColorPicker.SetBinding(ColorPicker.SelectedColorProperty, new Binding()
                    {
                        Path = new PropertyPath("Color"),
                        Source = FindResource(ThemeControls[i].BrushName),
                    });
                    ThemeEditorControlsGrid.Children.Add(newTEColorPicker);
                }
            }
            else
            {
                // Only the panel is hidden and the column collapsed to 0. The children and
                // ThemeControls stay as they are until the next opening rebuilds them.
                Width -= 500d;
                ThemeEditorGrid.Visibility = Visibility.Collapsed;
                MainGrid.ColumnDefinitions[2].Width = new GridLength(0d);
            }
        }
        
        /// <summary>
        /// Rebuilds Themes from the .xml files directly in the Themes folder and binds the theme
        /// list box to the new collection. Subfolders are not searched.
        /// </summary>
        private void LoadThemeList()
        {
            Logger.WriteLine(LoggingLevel.Info, "Listing themes");
            string ThemeFolder = AppDomain.CurrentDomain.BaseDirectory + "Themes";
            // A new collection replaces the old one instead of being cleared, which is why the
            // list box binding is set again at the end.
            Themes = new ObservableCollection<ListTheme>();
            if (Directory.Exists(ThemeFolder))
            {
                foreach (string file in Directory.GetFiles(ThemeFolder, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    Logger.WriteLine(LoggingLevel.Debug, "  " + Path.GetFileName(file));
                    // The display name is the file name with ".xml" removed, so "Dark.xml" lists
                    // as "Dark". The other handlers rebuild the path from this name.
                    Themes.Add(new ListTheme(Path.GetFileName(file).Replace(".xml", ""), file));
                }
            }
            else
            {
                // With no folder, the empty collection is still bound, so the list box shows no
                // themes instead of stale ones.
                Logger.WriteLine(LoggingLevel.Error, "Themes folder not found");
            }
            // An empty path binds ItemsSource to the Themes collection itself.
            ThemeListBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding()
            {
                Path = new PropertyPath(""),
                Source = Themes
            });
        }
        #endregion
        
        #region Theme Editor
        /// <summary>
        /// Creates a theme file from the built-in default colours, not from the colours currently
        /// in the editor, and then reloads the list.
        /// </summary>
        private void NewThemeButton_Click(object sender, RoutedEventArgs e)
        {
            TextInputDialog dlg = new TextInputDialog()
            {
                Owner = this,
                Title = "New Theme"
            };
            string NewThemeName = dlg.ShowDialog("Please enter a name for this theme.");
            // An empty answer ends the handler with nothing saved.
            if (NewThemeName == "")
            {
                return;
            }
            // IndexOfAny gives the position of the first character that is not allowed in a file
            // name, and Substring shows just that character. For "a/b", badChar is 1 and "/" is
            // reported.
            int badChar = NewThemeName.IndexOfAny(Path.GetInvalidFileNameChars());
            if (badChar >= 0)
            {
                MessageBox.Show("Please only use valid characters for the theme name. The invalid character detected was: " + NewThemeName.Substring(badChar, 1), "Invalid Theme Name", MessageBoxButton.OK);
                return;
            }
            string newThemeFilename = AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + NewThemeName + ".xml";
            // An existing file is overwritten only after the user answers Yes; answering No leaves
            // both the file and the list untouched.
            if (File.Exists(newThemeFilename))
            {
                if (MessageBox.Show("There is already a theme called " + NewThemeName + ". Would you like to overwrite it?", "Duplicate Theme Name", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                // The old entry is matched by name. The list is rebuilt by LoadThemeList after
                // saving in any case.
                var item = Themes.FirstOrDefault(x => x.Name == NewThemeName);
                if (item != null)
                {
                    Themes.Remove(item);
                }
            }
            // The full path and the default XML text are passed; SaveThemeButton_Click passes the
            // theme name and an XmlTheme instead.
            Peripheral_FX.Styles.Themes.SaveTheme(newThemeFilename, GetThemeData());
            LoadThemeList();
        }
        
        /// <summary>
        /// Returns a complete theme document with one Color element per key. It also holds five
        /// ToggleSwitch ".Disabled" keys that ThemeControls does not list; loading such a file
        /// skips them.
        /// </summary>
        private string GetThemeData()
        {
            return @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<Theme>
  
<Color Key=""Button.Background"">#FF4D4D50</Color>
<Color Key=""Button.Background.Disabled"">#FF202021</Color>
<Color Key=""Button.Background.Hover"">#FF606062</Color>
<Color Key=""Button.Border"">#FF404040</Color>
<Color Key=""Button.Border.Disabled"">#FFADB2B5</Color>
<Color Key=""Button.Border.Hover"">#FF909092</Color>
<Color Key=""Button.Path"">#FFF4F4F5</Color>
<Color Key=""Button.Path.Disabled"">#FF838383</Color>
<Color Key=""Button.Text"">#FFF4F4F5</Color>
<Color Key=""Button.Text.Disabled"">#FF838383</Color>

<Color Key=""ButtonSpinner.Background"">#FF4D4D50</Color>
<Color Key=""ButtonSpinner.Border"">#FF404040</Color>
<Color Key=""ButtonSpinner.Path"">#FFF4F4F5</Color>

<Color Key=""ByteUpDown.Background"">#FF4D4D50</Color>
<Color Key=""ByteUpDown.Background.Disabled"">#FF202021</Color>
<Color Key=""ByteUpDown.Border"">#FF404040</Color>
<Color Key=""ByteUpDown.Border.Disabled"">#FFADB2B5</Color>
<Color Key=""ByteUpDown.Text"">#FFF4F4F5</Color>
<Color Key=""ByteUpDown.Text.Disabled"">#FF838383</Color>

<Color Key=""CheckBox.Path.Checked"">#FF30FF30</Color>
<Color Key=""CheckBox.Path.Unchecked"">#FFFF3030</Color>
<Color Key=""CheckBox.Text"">#FFF4F4F5</Color>
<Color Key=""CheckBox.Text.Disabled"">#FF303030</Color>

<Color Key=""ColorCanvas.Background"">#FF2D2D30</Color>
<Color Key=""ColorCanvas.Border"">#FF404040</Color>
<Color Key=""ColorCanvas.Text"">#FFF4F4F5</Color>

<Color Key=""ComboBox.Background"">#FF4D4D50</Color>
<Color Key=""ComboBox.Border"">#FF404040</Color>
<Color Key=""ComboBox.Button"">#FF707072</Color>
<Color Key=""ComboBox.Path"">#FFF4F4F5</Color>
<Color Key=""ComboBox.Text"">#FFF4F4F5</Color>

<Color Key=""DoubleUpDown.Background"">#FF4D4D50</Color>
<Color Key=""DoubleUpDown.Background.Disabled"">#FF202021</Color>
<Color Key=""DoubleUpDown.Border"">#FF404040</Color>
<Color Key=""DoubleUpDown.Border.Disabled"">#FFADB2B5</Color>
<Color Key=""DoubleUpDown.Text"">#FFF4F4F5</Color>
<Color Key=""DoubleUpDown.Text.Disabled"">#FF838383</Color>

<Color Key=""IntegerUpDown.Background"">#FF4D4D50</Color>
<Color Key=""IntegerUpDown.Background.Disabled"">#FF202021</Color>
<Color Key=""IntegerUpDown.Border"">#FF404040</Color>
<Color Key=""IntegerUpDown.Border.Disabled"">#FFADB2B5</Color>
<Color Key=""IntegerUpDown.Text"">#FFF4F4F5</Color>
<Color Key=""IntegerUpDown.Text.Disabled"">#FF838383</Color>

<Color Key=""Label.Text"">#FFF4F4F5</Color>

<Color Key=""ListBox.Background"">#FF4D4D50</Color>
<Color Key=""ListBox.Background.Disabled"">#FF202021</Color>
<Color Key=""ListBox.Border"">#FF707072</Color>
<Color Key=""ListBox.Border.Disabled"">#FF404041</Color>

<Color Key=""ListItem.Text"">#FFF4F4F5</Color>
<Color Key=""Label.Text.Error"">#FFFF0000</Color>
<Color Key=""Label.Text.Notice"">#FFFFA500</Color>

<Color Key=""ScrollBar.Grip"">#FFD0D0D2</Color>
<Color Key=""ScrollBar.Grip.Disabled"">#FF606062</Color>
<Color Key=""ScrollBar.Track"">#FFEEEEF0</Color>
<Color Key=""ScrollBar.Track.Disabled"">#FF505052</Color>

<Color Key=""TextBox.Background"">#FF4D4D50</Color>
<Color Key=""TextBox.Border"">#FF404040</Color>
<Color Key=""TextBox.Text"">#FFF4F4F5</Color>

<Color Key=""TextOnlyButton.Text"">#FFF4F4F5</Color>

<Color Key=""ToggleSwitch.Background"">#FF4D4D50</Color>
<Color Key=""ToggleSwitch.Background.Disabled"">#FF202021</Color>
<Color Key=""ToggleSwitch.Border"">#FF404040</Color>
<Color Key=""ToggleSwitch.Border.Disabled"">#FFADB2B5</Color>
<Color Key=""ToggleSwitch.Foreground"">#FFF4F4F5</Color>
<Color Key=""ToggleSwitch.Foreground.Disabled"">#FF838383</Color>
<Color Key=""ToggleSwitch.Thumb.Background"">#FF707072</Color>
<Color Key=""ToggleSwitch.Thumb.Background.Disabled"">#FF151516</Color>
<Color Key=""ToggleSwitch.Thumb.Border"">#FF58585A</Color>
<Color Key=""ToggleSwitch.Thumb.Border.Disabled"">#FF202021</Color>

<Color Key=""Window.Background"">#FF2D2D30</Color>
<Color Key=""Window.Border"">#FFFF0080</Color>
<Color Key=""Window.ControlBox.Button.Hover"">#FF606062</Color>
<Color Key=""Window.ControlBox.Button.Path"">#FFF4F4F5</Color>
<Color Key=""Window.ControlBox.Button.Pressed"">#FF202022</Color>
<Color Key=""Window.Text"">#FFF4F4F5</Color>
</Theme>";
        }
        
        /// <summary>
        /// Saves the colours now held by the brushes into the selected theme. Nothing happens when
        /// no theme is selected.
        /// </summary>
        private void SaveThemeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ThemeListBox.SelectedIndex == -1)
                return;
            // The check compares exact types, so an item of any other type, including a subclass
            // of ListTheme, also stops the save.
            if (ThemeListBox.SelectedItem.GetType() != typeof(ListTheme))
                return;
            Peripheral_FX.Styles.Themes.SaveTheme(((ListTheme)ThemeListBox.SelectedItem).Name, ControlsToTheme(ThemeControls));
        }
        
        /// <summary>
        /// Builds an XmlTheme with one Color entry per ThemeControl, in list order, taking each
        /// value from the brush that control is bound to.
        /// </summary>
        private XmlTheme ControlsToTheme(List<ThemeControl> ThemeControlList)
        {
            XmlTheme Result = new XmlTheme()
            {
                Color = new List<XmlTheme.ThemeColor>()
            };
            foreach (ThemeControl tc in ThemeControlList)
            {
                SolidColorBrush scb = (SolidColorBrush)FindResource(tc.BrushName);
                if (scb != null)
                {
                    // For a Color, ToString gives the "#AARRGGBB" form, which is the
                    // nine-character format String2Color reads back.
                    Result.Color.Add(new XmlTheme.ThemeColor(){ Key = tc.Name, Value = scb.Color.ToString() });
                }
            }
            return Result;
        }
        
        /// <summary>
        /// Deletes the selected theme's file after a Yes answer and reloads the list either way.
        /// </summary>
        private void DeleteThemeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ThemeListBox.SelectedIndex == -1)
                return;
            if (ThemeListBox.SelectedItem.GetType() != typeof(ListTheme))
                return;
            ListTheme lt = (ListTheme)ThemeListBox.SelectedItem;
            if (MessageBox.Show("Are you sure you wish to delete the theme " + lt.Name + "?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    Logger.WriteLine(LoggingLevel.Info, "Deleting theme: " + AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + lt.Name + ".xml");
                    // The path is rebuilt from the displayed name. A delete failure is only
                    // logged, and the user sees no message.
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + lt.Name + ".xml");
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Error deleting the theme: " + ex.Message);
                }
            }
            // Rebuilding the list clears its selection, whether or not a file was deleted.
            LoadThemeList();
        }
        
        /// <summary>
        /// Applies a theme file to the brush resources, so every bound control and picker takes the
        /// new colours at once. The sender is cast to ListBoxItem, so this handler must be attached
        /// to the list items, not to the list box.
        /// </summary>
        private void ThemeListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListTheme lt = (ListTheme)((ListBoxItem)sender).Content;
            XmlTheme xt = Peripheral_FX.Styles.Themes.LoadTheme(AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + lt.Name + ".xml");
            if (xt == null)
            {
                return;
            }
            foreach (XmlTheme.ThemeColor tc in xt.Color)
            {
                // Keys with no matching ThemeControl are skipped, and brushes whose key is absent
                // from the file keep their current colour.
                ThemeControl themeControl = ThemeControls.FirstOrDefault(x => x.Name == tc.Key);
                if (themeControl != null)
                {
                    ((SolidColorBrush)FindResource(themeControl.BrushName)).Color = String2Color(tc.Value);
                }
            }
            // Recorded only after a file loads; when LoadTheme returns null the handler has
            // already returned and LastTheme is left as it was.
            Settings.LastTheme = lt.Name;
        }
        
        /// <summary>
        /// Parses "#AARRGGBB" text into a Color, with alpha first. Any other length, a missing "#"
        /// or a non-hex digit gives fully transparent black.
        /// </summary>
        private Color String2Color(string s)
        {
            if (s.Substring(0,1) != "#")
            {
                return Color.FromArgb(0, 0, 0, 0);
            }
            if (s.Length != 9)
            {
                return Color.FromArgb(0, 0, 0, 0);
            }
            try
            {
                // Each pair of hex digits is one byte: "#80FF0000" gives a = 128, r = 255, g = 0,
                // b = 0.
                byte a = Convert.ToByte(s.Substring(1,2), 16);
                byte r = Convert.ToByte(s.Substring(3,2), 16);
                byte g = Convert.ToByte(s.Substring(5,2), 16);
                byte b = Convert.ToByte(s.Substring(7,2), 16);
                return Color.FromArgb(a, r, g, b);
            }
            catch
            {
                // Convert.ToByte throws FormatException on a digit that is not hex, such as "GG";
                // the catch turns that into transparent black.
                return Color.FromArgb(0, 0, 0, 0);
            }
        }
        #endregion
        
        #region Settings
        /// <summary>
        /// Before showing the panel, selects in each combo box the profile whose name matches the
        /// saved setting. If no profile matches, that box keeps its previous selection.
        /// </summary>
        private void SettingsShowButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListProfile lp in Profiles)
            {
                if (lp.Name == Settings.SwitchProfileWhenIdleProfile)
                {
                    SSwitchProfileWhenIdleComboBox.SelectedItem = lp;
                }
                if (lp.Name == Settings.SwitchProfileWhenLockedProfile)
                {
                    SSwitchProfileWhenLockedComboBox.SelectedItem = lp;
                }
            }
            SettingsGrid.Visibility = Visibility.Visible;
        }

        private void SettingsHideButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// IsChecked is nullable, and only true enables capture; an indeterminate box counts as
        /// off. The stored setting then decides whether audio starts or stops.
        /// </summary>
        private void SEnableAudioCapture_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (SEnableAudioCapture.IsChecked == true)
            {
                Settings.EnableAudioCapture = true;
            }
            else
            {
                Settings.EnableAudioCapture = false;
            }
            if (Settings.EnableAudioCapture)
            {
                Engine.Properties.Audio.Start();
            }
            else
            {
                Engine.Properties.Audio.Stop();
            }
        }
        
        /// <summary>
        /// Points SAudioDevice at either the input or the output device names, following the box,
        /// and reselects the device saved for that direction.
        /// </summary>
        public void SUseAudioInputDevice_CheckChanged(object sender, RoutedEventArgs e)
        {
            // The handler can run while the window is still being built, before SAudioDevice
            // exists, so it returns then.
            if (SAudioDevice == null)
                return;
            // Removes the previous ItemsSource binding before the other list is bound.
            BindingOperations.ClearAllBindings(SAudioDevice);
            if (SUseAudioInputDevice.IsChecked == true)
            {
                SAudioDevice.SetBinding(ItemsControl.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath("."),
                    Source = InputDeviceNames
                });
                if (InputDevices != null && InputDevices.Count > 0)
                {
                    // When the saved name is not in the list, FirstOrDefault gives null, IndexOf
                    // gives -1 and the current selection is left unchanged.
                    int SelectedDevice = InputDeviceNames.IndexOf(InputDeviceNames.FirstOrDefault(x => x == Settings.InputDevice));
                    if (SelectedDevice != -1)
                    {
                        SAudioDevice.SelectedIndex = SelectedDevice;
                    }
                }
            }
            else
            {
                SAudioDevice.SetBinding(ItemsControl.ItemsSourceProperty, new Binding()
                {
                    Path = new PropertyPath("."),
                    Source = OutputDeviceNames
                });
                if (OutputDevices != null && OutputDevices.Count > 0)
                {
                    int SelectedDevice = OutputDeviceNames.IndexOf(OutputDeviceNames.FirstOrDefault(x => x == Settings.OutputDevice));
                    if (SelectedDevice != -1)
                    {
                        SAudioDevice.SelectedIndex = SelectedDevice;
                    }
                }
            }
            // The default device is looked up in the list just bound. The setting is read rather
            // than the box, whose binding follows SUseAudioInputDevice only after this handler.
            if (SUseAudioInputDevice.IsChecked == true ? Settings.UseDefaultInputDevice : Settings.UseDefaultOutputDevice)
                SUseDefaultAudioDevice_CheckChanged(null, null);
        }
        
        /// <summary>
        /// Saves the chosen device name for the current direction between stopping and restarting
        /// audio, so Start runs with the new setting in place.
        /// </summary>
        private void SAudioDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebinding the list can leave nothing selected (-1); there is no name to save then
            // and audio is left running.
            if (SAudioDevice.SelectedIndex == -1)
                return;
            // Stopping first means the running audio is never left on a device other than the one
            // recorded in Settings.
            Engine.Properties.Audio.Stop();
            if (SUseAudioInputDevice.IsChecked == true)
            {
                Settings.InputDevice = (string)SAudioDevice.SelectedItem;
            }
            else
            {
                Settings.OutputDevice = (string)SAudioDevice.SelectedItem;
            }
            Engine.Properties.Audio.Start();
        }
        
        /// <summary>
        /// While the box is ticked, manual choice is disabled and the system default capture or
        /// render device, matching the direction, is selected by its friendly name.
        /// </summary>
        private void SUseDefaultAudioDevice_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (SAudioDevice == null)
                return;
            if (SUseDefaultAudioDevice.IsChecked == true)
            {
                // The list is disabled before the lookup, so on the early return below it remains
                // disabled.
                SAudioDevice.IsEnabled = false;
                if (SUseAudioInputDevice.IsChecked == true)
                {
                    Engine.Properties.Audio.LoadDevices(true);
                    // LoadDevices(true) runs before the lookup, so the default device is asked for
                    // after the device list has been reloaded.
                    MMDevice mmdevice = Engine.Properties.Audio.GetDefaultDevice(DataFlow.Capture);
                    if (mmdevice == null)
                    {
                        // With no default device, the box is unticked instead of leaving an empty
                        // choice; the list is re-enabled only when this handler runs with the box
                        // unchecked.
                        SUseDefaultAudioDevice.IsChecked = false;
                        return;
                    }
                    // Setting SelectedIndex raises SelectionChanged; if several items share the
                    // friendly name, the last one is selected.
                    for (int i = 0; i < SAudioDevice.Items.Count; i++)
                    {
                        if ((string)SAudioDevice.Items[i] == mmdevice.FriendlyName)
                        {
                            SAudioDevice.SelectedIndex = i;
                        }
                    }
                }
                else
                {
                    Engine.Properties.Audio.LoadDevices(true);
                    MMDevice mmdevice = Engine.Properties.Audio.GetDefaultDevice(DataFlow.Render);
                    if (mmdevice == null)
                    {
                        SUseDefaultAudioDevice.IsChecked = false;
                        return;
                    }
                    for (int i = 0; i < SAudioDevice.Items.Count; i++)
                    {
                        if ((string)SAudioDevice.Items[i] == mmdevice.FriendlyName)
                        {
                            SAudioDevice.SelectedIndex = i;
                        }
                    }
                }
            }
            else
            {
                SAudioDevice.IsEnabled = true;
            }
        }
        
        private void SAudioReloadDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            Engine.Properties.Audio.LoadDevices(false);
        }

        private void SStartWithWindows_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Does nothing until InitializationDone is set, so setting the box's state during
            // start-up does not write the registry.
            if (!InitializationDone)
                return;
            if (SStartWithWindows.IsChecked == true)
            {
                SetStartWithWindowsRegistryKey(true);
            }
            else
            {
                SetStartWithWindowsRegistryKey(false);
            }
        }
        
        private void SSwitchProfileWhenIdleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebinding the profile list (after a profile is deleted or overwritten) leaves
            // nothing selected, and there is no profile to take then.
            if (SSwitchProfileWhenIdleComboBox.SelectedItem == null)
                return;
            Settings.SwitchProfileWhenIdleProfile = ((ListProfile)SSwitchProfileWhenIdleComboBox.SelectedItem).Name;
        }
        
        private void SSwitchProfileWhenLockedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the profile name is stored; SettingsShowButton_Click maps it back to a
            // ListProfile by comparing names.
            if (SSwitchProfileWhenLockedComboBox.SelectedItem == null)
                return;
            Settings.SwitchProfileWhenLockedProfile = ((ListProfile)SSwitchProfileWhenLockedComboBox.SelectedItem).Name;
        }
        
        /// <summary>
        /// Adds or removes the "PeripheralFX" value under StartWithWindowsRegistryKey, which must
        /// be open for writing.
        /// </summary>
        private void SetStartWithWindowsRegistryKey(bool enabled)
        {
            if (enabled)
            {
                // The path is quoted so that the spaces in the folder or in "Peripheral FX.exe"
                // stay part of one command.
                StartWithWindowsRegistryKey.SetValue("PeripheralFX", "\"" + AppDomain.CurrentDomain.BaseDirectory + "Peripheral FX.exe\"");
            }
            else
            {
                // Passing false means no exception is thrown when the value is already absent.
                StartWithWindowsRegistryKey.DeleteValue("PeripheralFX", false);
            }
        }
        
        private void SSwitchProfileWhenIdle_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (SSwitchProfileWhenIdle.IsChecked == true)
            {
                Logger.WriteLine(LoggingLevel.Info, "Starting idle watcher.");
                RunIdleWatcher = true;
                // A task that is still running from a quick off/on toggle keeps going, because
                // RunIdleWatcher is true again before it checks the flag, so a new one starts only
                // when none runs.
                if (IdleWatcherTask == null || IdleWatcherTask.IsCompleted)
                {
                    // Task.Start schedules IdleWatcher on the thread pool, so its loop and sleeps
                    // never block the UI thread.
                    IdleWatcherTask = new Task(() => IdleWatcher());
                    IdleWatcherTask.Start();
                }
            }
            else
            {
                // Turning the option off only clears the flag; the running loop notices it on its
                // next pass, at most about one second later.
                RunIdleWatcher = false;
            }
        }
        
        /// <summary>
        /// SystemEvents.SessionSwitch reports lock and unlock. With SwitchProfileWhenLocked off,
        /// both are ignored.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (!Settings.SwitchProfileWhenLocked)
                return;
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                // This is where we switch the profile when we lock (and store the current profile for switch back later)
                if (Settings.SwitchProfileWhenLockedProfile != "")
                {
                    // The profile in use is recorded before the switch so that unlock can return
                    // to it.
                    ProfileBeforeLockSwitch = CurrentProfile.ProfileName;
                    if (ProfileBeforeIdleSwitch != "")
                    {
                        // We don't want to go back to the idle profile if we switch profiles when we idled and then went away while still idle
                        ProfileBeforeIdleSwitch = "";
                    }
                    LoadProfile(Settings.SwitchProfileWhenLockedProfile);
                }
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                // Unlock loads whatever name the lock step stored, then clears it; IdleWatcher
                // acts only while this record is empty.
                LoadProfile(ProfileBeforeLockSwitch);
                ProfileBeforeLockSwitch = "";
            }
        }
        
        /// <summary>
        /// Once a second, compares the idle time with the configured threshold. It switches to the
        /// idle profile once per idle period and restores the previous profile when input returns.
        /// </summary>
        private void IdleWatcher()
        {
            while (ApplicationRunning && RunIdleWatcher)
            {
                uint IdleTime = GetLastInputTime();
                // Idle seconds are divided into whole minutes: 179 seconds count as 2 minutes, so
                // with a setting of 3 nothing happens until 180 seconds.
                if ((IdleTime / 60) >= Settings.SwitchProfileWhenIdleTime)
                {
                    // We are idle
                    if (ProfileBeforeLockSwitch == "" && ProfileBeforeIdleSwitch == "") // We don't want to conflict with the profile switch when we lock
                    {
                        // Setting this record also stops the switch from repeating every second
                        // while the user stays idle.
                        ProfileBeforeIdleSwitch = CurrentProfile.ProfileName; // Remember which profile we were using
                        // LoadProfile runs on the UI thread through the Dispatcher, and Invoke
                        // waits until it returns.
                        Dispatcher.Invoke(() => LoadProfile(Settings.SwitchProfileWhenIdleProfile)); // load the new profile
                    }
                }
                // Fewer than 10 seconds since the last input counts as active again. Between 10
                // seconds and the threshold, neither branch acts.
                if (IdleTime < 10) // we aren't idle
                {
                    if (ProfileBeforeIdleSwitch != "" && ProfileBeforeLockSwitch == "")
                    {
                        Dispatcher.Invoke(() => LoadProfile(ProfileBeforeIdleSwitch)); // load the profile we had when we went idle
                        // Invoke has finished reading ProfileBeforeIdleSwitch before it is cleared
                        // here; clearing it earlier would pass an empty name to LoadProfile.
                        ProfileBeforeIdleSwitch = ""; // clear the record of the profile we were using
                    }
                }
                // This one-second pause is also the delay between clearing RunIdleWatcher and the
                // loop ending.
                Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// Returns the whole seconds since the last keyboard or mouse input in the session, or 0
        /// when GetLastInputInfo fails.
        /// </summary>
        private uint GetLastInputTime()
        {
            uint idleTime = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to hold the size of the structure before the call.
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;
            // Casting TickCount to uint keeps the subtraction in unsigned arithmetic, so it stays
            // correct modulo 2^32 after the int counter turns negative.
            uint envTicks = (uint)Environment.TickCount;
            if (GetLastInputInfo(ref lastInputInfo))
            {
                uint lastInputTick = lastInputInfo.dwTime;
                // For example, envTicks 5000 and dwTime 2000 give 3000 ms, which is returned as 3
                // seconds.
                idleTime = envTicks - lastInputTick;
            }
            // For a uint this is true only when idleTime is 0, as it stays when the call fails.
            if (idleTime <= 0)
            {
                return 0;
            }
            // Integer division drops the milliseconds, so 1999 ms becomes 1 second.
            return idleTime / 1000;
        }
        #endregion
    }
}
