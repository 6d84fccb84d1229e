/*
 * Builds the controls for the layer properties panel from one profile layer: a label and text box
 * bound to the layer's Name, and a label and combo box that offers three effect types and is bound
 * to the layer's Effect.Type. The controls are placed in column 0 or 1 and stacked by their top
 * margin rather than by grid rows. They are returned without a parent, and LayersListBox_Selected
 * adds them to LayerPropertiesGrid. When the effect type changes,
 * LayerEffectComboBox_SelectionChanged reselects the layer so its panels can be rebuilt.
 */
namespace Peripheral_FX
{
    using DeviceManager.XmlClasses;
    using Peripheral_FX.Engine;
    using static Peripheral_FX.Engine.XmlProfile;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// The layer is passed by ref but never reassigned here; the returned controls need a grid
        /// with at least two columns.
        /// </summary>
        private List<Control> LayerPropertiesGridBuilder(ref Engine.XmlProfile.ProfileDevice.ProfileDeviceLayer layer)
        {
            List<Control> LayerPropertiesGridControls = new List<Control>();

            // Each row is a 24 px vertical slot set through the top margin: row 0 starts at 0 and
            // row 1 at 24, and the 22 px inputs get 3 px more, so the row 1 combo box sits at 27.
            int row = 0;
            //Create the label for the layer name
            Label layerNameLabel = new Label()
            {
                Margin = new Thickness(0, row * 24, 5, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                Style = (Style)FindResource("LabelStyle"),
                Content = "Layer Name: "
            };
            Grid.SetColumn(layerNameLabel, 0);
            LayerPropertiesGridControls.Add(layerNameLabel);

            //Create the textbox for the label name
            TextBox layerNameTextBox = new TextBox()
            {
                Margin = new Thickness(5, (row * 24) + 3, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                VerticalContentAlignment = VerticalAlignment.Center,
                Style = (Style)FindResource("TextBoxStyle"),
                Height = 22
            };
            Grid.SetColumn(layerNameTextBox, 1);
            // The binding source is the layer object itself, so typing writes straight into that
            // layer's Name.
            layerNameTextBox.SetBinding(TextBox.TextProperty, new Binding()
            {
                Path = new System.Windows.PropertyPath("Name", null),
                Source = layer,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged//Otherwise it is only updated on lostFocus, other properties are actively updating
            });
            LayerPropertiesGridControls.Add(layerNameTextBox);
            row++;

            //Create the label for the effect select
            Label effectLabel = new Label()
            {
                Margin = new Thickness(0, row * 24, 5, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                Style = (Style)FindResource("LabelStyle"),
                Content = "Effect: "
            };
            Grid.SetColumn(effectLabel, 0);
            LayerPropertiesGridControls.Add(effectLabel);

            //Create the combobox for choosing the layer effect type
            ComboBox effectComboBox = new ComboBox()
            {
                Margin = new Thickness(5, (row * 24) + 3, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                Style = (Style)FindResource("ComboBoxStyle"),
                Height = 22
            };
            Grid.SetColumn(effectComboBox, 1);
            // The items are the enum values themselves, so the SelectedItem binding below can
            // match Type against them directly.
            effectComboBox.Items.Add(LayerEffect.Fill);
            effectComboBox.Items.Add(LayerEffect.RandomLights);
            effectComboBox.Items.Add(LayerEffect.Spectrograph);

            // The source is the Effect object the layer holds now, so this binding keeps following
            // that object until the panel is rebuilt.
            effectComboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding()
            {
                Path = new System.Windows.PropertyPath("Type", null),
                Source = layer.Effect
            });
            // Subscribing only after the binding is set means the selection the binding sets at
            // first does not raise this handler.
            effectComboBox.SelectionChanged += LayerEffectComboBox_SelectionChanged;
            LayerPropertiesGridControls.Add(effectComboBox);
            // Leaves row pointing at the next free slot for any further rows.
            row++;            

            return LayerPropertiesGridControls;
        }
    }
}
