/*
 * Edits a random-lights color range, a lower and an upper bound, for either the start or the end
 * of the selected layer in a shared slider panel. The Start and End handlers fill in any missing
 * bounds, show the stored values, record which range is open in RandomLightsEditing, and lock the
 * rest of the window. Save writes the slider colors back to the start or end fields, while Cancel
 * drops them. Both then unlock the window and empty ColorSettingsGrid.
 */
using ProfileDeviceLayer = Peripheral_FX.Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer;
using ProfileDeviceLayerColor = Peripheral_FX.Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer.ProfileDeviceLayerColor;
using System.Windows;
using System.Windows.Media;

namespace Peripheral_FX
{
    public partial class MainWindow : Window
    {
        private void StartColorButton_Click(object sender, RoutedEventArgs e)
        {
            ProfileDeviceLayer layer = (ProfileDeviceLayer) LayersListBox.SelectedItem;

            // The color block is created on first use so that the range fields below can be given
            // defaults.
            if (layer.Color == null) { layer.Color = new ProfileDeviceLayerColor(); }

            // Missing bounds default to opaque black and opaque white in #AARRGGBB form, which
            // ColorConverter parses further down.
            if (layer.Color.RLStartColorLower == null) { layer.Color.RLStartColorLower = "#FF000000"; }
            if (layer.Color.RLStartColorUpper == null) { layer.Color.RLStartColorUpper = "#FFFFFFFF"; }

            RandomLightsOldLower.Text = layer.Color.RLStartColorLower;
            RandomLightsOldUpper.Text = layer.Color.RLStartColorUpper;
            // This label is the only record of which range is open, and the save handler reads it
            // to choose the target fields.
            RandomLightsEditing.Text = "Start";

            ToggleUIForRandomLights(true);

            // Clearing first leaves the slider grid as the only child, so repeated clicks do not
            // add it twice.
            ColorSettingsGrid.Children.Clear();
            ColorSettingsGrid.Children.Add(ColorSlidersGrid);
            RandomLightsSliders.LowerColor = (Color) ColorConverter.ConvertFromString(layer.Color.RLStartColorLower);
            RandomLightsSliders.UpperColor = (Color) ColorConverter.ConvertFromString(layer.Color.RLStartColorUpper);       
        }

        private void EndColorButton_Click(object sender, RoutedEventArgs e)
        {
            ProfileDeviceLayer layer = (ProfileDeviceLayer) LayersListBox.SelectedItem;

            if (layer.Color == null) { layer.Color = new ProfileDeviceLayerColor(); }

            if (layer.Color.RLEndColorLower == null) { layer.Color.RLEndColorLower = "#FF000000"; }
            if (layer.Color.RLEndColorUpper == null) { layer.Color.RLEndColorUpper = "#FFFFFFFF"; }


            RandomLightsOldLower.Text = layer.Color.RLEndColorLower;
            RandomLightsOldUpper.Text = layer.Color.RLEndColorUpper;
            RandomLightsEditing.Text = "End";

            ToggleUIForRandomLights(true);
            ColorSettingsGrid.Children.Clear();
            ColorSettingsGrid.Children.Add(ColorSlidersGrid);
            RandomLightsSliders.LowerColor = (Color) ColorConverter.ConvertFromString(layer.Color.RLEndColorLower);
            RandomLightsSliders.UpperColor = (Color) ColorConverter.ConvertFromString(layer.Color.RLEndColorUpper);
        }

        private void RLSaveButton_Click(object sender, RoutedEventArgs e)
        {
            ProfileDeviceLayer layer = (ProfileDeviceLayer) LayersListBox.SelectedItem;

            if (layer.Color == null) { layer.Color = new ProfileDeviceLayerColor(); }

            // Any label other than "Start" saves to the end fields.
            if (RandomLightsEditing.Text == "Start")
            {
                // Color.ToString yields #AARRGGBB, so opaque red is stored as "#FFFF0000", the
                // same form that is parsed when editing reopens.
                layer.Color.RLStartColorLower = RandomLightsSliders.LowerColor.ToString();
                layer.Color.RLStartColorUpper = RandomLightsSliders.UpperColor.ToString();
            }
            else
            {
                layer.Color.RLEndColorLower = RandomLightsSliders.LowerColor.ToString();
                layer.Color.RLEndColorUpper = RandomLightsSliders.UpperColor.ToString();
            }

            ToggleUIForRandomLights(false);
            ColorSettingsGrid.Children.Clear();
        }

        /// <summary>
        /// The layer is left unchanged, and the slider values are discarded.
        /// </summary>
        private void RLCancelButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleUIForRandomLights(false);
            ColorSettingsGrid.Children.Clear();
        }

        /// <summary>
        /// While editing is true, the sliders are shown and the device, corner, layer and profile
        /// save/cancel controls are disabled.
        /// </summary>
        private void ToggleUIForRandomLights(bool editing)
        {
            ColorSlidersGrid.Visibility = (editing) ? Visibility.Visible : Visibility.Collapsed;

            DevicesGrid.IsEnabled = !editing;
            CornerGrid.IsEnabled = !editing;
            LayerPropertiesGrid.IsEnabled = !editing;
            LayerEffectGrid.IsEnabled = !editing;
            SaveProfileButton.IsEnabled = !editing;
            CancelProfileButton.IsEnabled = !editing;
        }
    }
}
