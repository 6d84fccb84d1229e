/*
 * Builds the settings controls for one device layer's effect in code and returns them as a flat
 * list, with each control's grid column and top margin already set. The layer's Effect.Type picks
 * which set is built. Spectrograph settings bind to properties on layer.Effect, random-light
 * settings bind to properties on layer.Color, and any other type gives an empty list. Values move
 * between the controls and those objects through WPF Bindings, not through event code here. The
 * colour rows also add visibility bindings driven by a toggle, and wire their Edit buttons to
 * click handlers on MainWindow.
 */
using Peripheral_FX.Engine;
using Peripheral_FX.Styles;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using BooleanToVisibilityConverter = Peripheral_FX.Styles.BooleanToVisibilityConverter;

namespace Peripheral_FX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Builds the effect grid for the specified layer.
        /// </summary>
        /// <param name="layer">The profile device layer.</param>
        /// <returns>The list of UI controls for the layer's effect grid.</returns>

        private List<System.Windows.Controls.Control> LayerEffectGridBuilder(ref XmlProfile.ProfileDevice.ProfileDeviceLayer layer)
        {

            

            // A new list and new controls are made on every call, so a second call for the same
            // layer gives a second, independent set bound to the same sources. The method reads
            // layer but never assigns it, even though it is passed by ref.
            var controls = new List<System.Windows.Controls.Control>();
            // Both branches below share this counter, but only one branch runs per call.
            int row = 0;

            // No control gets Grid.Row, so each row's vertical position comes only from a top
            // margin of row * 24. For example, the third row (row = 2) sits 48 px down.
            // Incrementing row after each row is what keeps rows from overlapping.
            if (layer.Effect.Type == LayerEffect.Spectrograph)
            {
                #region Adds Bins per Point

                // Captions sit in column 0 and are right aligned, so their text ends against the
                // value column. A caption's top is row * 24, while 22 px inputs add 2 and
                // checkboxes add 5. For row 1, the caption top is 24 and the spinners' top is 26.
                var binsPerPointLabel = new Label()
                {
                    Margin = new Thickness(0, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),

                    Content = "Bins per Point:"
                };

                // Grid.SetColumn only sets an attached property. It takes effect once the control
                // is placed in a Grid, and this layout uses columns 0 to 3.
                Grid.SetColumn(binsPerPointLabel, 0);

                controls.Add(binsPerPointLabel);

                // The box offers only 1, 2, 4, 8 and 16. Selector matches SelectedItem against
                // these items by equality, so a stored value outside this list leaves the box with
                // nothing selected.
                var binsPerPointValue = new System.Windows.Controls.ComboBox()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxStyle"),

                    ItemsSource = new List<int>()
                {
                    1,
                    2,
                    4,
                    8,
                    16
                },
                    Height = 22
                };

                Grid.SetColumn(binsPerPointValue, 1);
                // The bins row has a single input, so it spans columns 1 to 3, the whole value
                // area.
                Grid.SetColumnSpan(binsPerPointValue, 3);

                // SelectedItem binds two-way by default in WPF, so picking an entry writes the
                // chosen int back to SpectroBinsPerPoint. Source is whatever layer.Effect holds
                // when this Binding is built, so assigning a new Effect to the layer later does
                // not retarget it.
                binsPerPointValue.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding()
                {
                    Path = new PropertyPath("SpectroBinsPerPoint"),
                    Source = layer.Effect
                });

                controls.Add(binsPerPointValue);

                row++;
                #endregion
                #region Adds Decibel Range
                // The decibel row has four cells: caption in column 0, low value in 1, "to" in 2
                // and high value in 3.
                var decibelRangeLabel = new Label()
                {
                    Margin = new Thickness(0, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),

                    Content = "Decibel Range:"
                };

                Grid.SetColumn(decibelRangeLabel, 0);

                controls.Add(decibelRangeLabel);

                // The low and high spinners share the range -120 to 0, and each clamps only its
                // own value.
                var decibelRangeLowValue = new IntegerUpDown()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = -120,
                    Maximum = 0,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(decibelRangeLowValue, 1);
                // The binding is attached after the column, but the order does not matter: the
                // column is a layout property and the binding only links Value to
                // SpectroDecibelRangeLow.
                decibelRangeLowValue.SetBinding(IntegerUpDown.ValueProperty, new Binding()
                {
                    Path = new PropertyPath("SpectroDecibelRangeLow"),
                    Source = layer.Effect
                });

                controls.Add(decibelRangeLowValue);

                // The "to" label stretches across column 2 and centres its text between the two
                // spinners. It uses the caption offset, row * 24, not the +2 used by inputs.
                var decibelRangeToLabel = new Label()
                {
                    Margin = new Thickness(0, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    Style = (Style)FindResource("LabelStyle"),

                    Content = "to"
                };

                Grid.SetColumn(decibelRangeToLabel, 2);

                controls.Add(decibelRangeToLabel);

                // This spinner's left margin is 0, not 5 like the low spinner's, so it sits right
                // against the "to" column.
                var decibelRangeHighValue = new IntegerUpDown()
                {
                    Margin = new Thickness(0, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = -120,
                    Maximum = 0,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(decibelRangeHighValue, 3);
                // Links Value to SpectroDecibelRangeHigh on the same layer.Effect object as the
                // low spinner.
                decibelRangeHighValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroDecibelRangeHigh"), Source = layer.Effect });

                controls.Add(decibelRangeHighValue);

                row++;
                #endregion
                #region Adds Frequency Range
                // The frequency caption has a left margin of 4, while the earlier captions use 0.
                // The vertical formula is the same.
                var frequencyRangeLabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Frequency Range:"
                };

                Grid.SetColumn(frequencyRangeLabel, 0);

                controls.Add(frequencyRangeLabel);

                // The low frequency spinner allows 0 to 20000 in steps of 10, so the arrows move
                // it 0, 10, 20 and so on.
                var frequencyRangeLowValue = new IntegerUpDown()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 0,
                    Maximum = 20000,
                    Increment = 10,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(frequencyRangeLowValue, 1);
                frequencyRangeLowValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroFrequencyRangeLow"), Source = layer.Effect });

                controls.Add(frequencyRangeLowValue);

                var frequencyRangeToLabel = new Label()
                {
                    Margin = new Thickness(0, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    Style = (Style)FindResource("LabelStyle"),

                    Content = "to"
                };

                Grid.SetColumn(frequencyRangeToLabel, 2);

                controls.Add(frequencyRangeToLabel);

                // The high frequency spinner starts at 10, not 0, so its smallest value is one
                // step above the low spinner's smallest value.
                var frequencyRangeHighValue = new IntegerUpDown()
                {
                    Margin = new Thickness(0, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 10,
                    Maximum = 20000,
                    Increment = 10,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(frequencyRangeHighValue, 3);
                frequencyRangeHighValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroFrequencyRangeHigh"), Source = layer.Effect });

                controls.Add(frequencyRangeHighValue);

                row++;
                #endregion
                #region Adds Logarithmic Checkboxes
                // This row has no caption in column 0. "Log. Volume" sits under the low-value
                // column, and "Log. Frequency" takes columns 2 and 3. Checkboxes have no fixed
                // Height here and use a top offset of +5, so the third row's boxes sit at 72 + 5 =
                // 77.
                var logarithmicVolume = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24 + 5, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("CheckBoxStyle"),
                    Content = "Log. Volume"
                };

                Grid.SetColumn(logarithmicVolume, 1);

                // IsChecked binds two-way by default in WPF, so ticking the box writes true or
                // false to SpectroLogarithmicVolume on layer.Effect.
                logarithmicVolume.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding() { Path = new PropertyPath("SpectroLogarithmicVolume"), Source = layer.Effect });

                controls.Add(logarithmicVolume);

                var logarithmicFrequency = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24 + 5, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("CheckBoxStyle"),
                    Content = "Log. Frequency"
                };

                Grid.SetColumn(logarithmicFrequency, 2);
                // Spanning columns 2 and 3 gives the longer checkbox text room beyond the narrow
                // "to" column.
                Grid.SetColumnSpan(logarithmicFrequency, 2);

                logarithmicFrequency.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding() { Path = new PropertyPath("SpectroLogarithmicFrequency"), Source = layer.Effect });

                controls.Add(logarithmicFrequency);

                //Amplify Factor
                row++;

                // The boost row mixes layouts: this checkbox fills columns 2 and 3, while the
                // "Boost Amount:" caption and spinner use columns 0 and 1 on the same row.
                var boostHigherFrequencies = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24 + 5, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("CheckBoxStyle"),
                    Content = "Boost Higher End"
                };

                Grid.SetColumn(boostHigherFrequencies, 2);
                Grid.SetColumnSpan(boostHigherFrequencies, 2);
                // Links IsChecked to SpectroBoostHigherFrequencies. The spinner on the same row
                // binds separately to SpectroBoostAmount.
                boostHigherFrequencies.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding() { Path = new PropertyPath("SpectroBoostHigherFrequencies"), Source = layer.Effect });

                controls.Add(boostHigherFrequencies);

                var boostAmountLabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Boost Amount:"
                };

                Grid.SetColumn(boostAmountLabel, 0);

                controls.Add(boostAmountLabel);

                // The boost amount is limited to 1 to 100. No Increment is set here, so the
                // spinner uses its own default step.
                var boostAmountValue = new IntegerUpDown()
                {
                    Margin = new Thickness(0, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 1,
                    Maximum = 100,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(boostAmountValue, 1);
                // Links the spinner's value to SpectroBoostAmount on layer.Effect.
                boostAmountValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroBoostAmount"), Source = layer.Effect });

                controls.Add(boostAmountValue);

                //Fading Checkboxes
                row++;

                // The fade row follows the boost row's layout: checkbox in columns 2 and 3,
                // caption and spinner in columns 0 and 1.
                var fadeAway = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24 + 5, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("CheckBoxStyle"),
                    Content = "Fade Away"
                };

                Grid.SetColumn(fadeAway, 2);
                Grid.SetColumnSpan(fadeAway, 2);

                fadeAway.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding() { Path = new PropertyPath("SpectroFadeAway"), Source = layer.Effect });

                controls.Add(fadeAway);
                //Fade Amount
                var fadeTimeLabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Fade Time (ms):"
                };

                Grid.SetColumn(fadeTimeLabel, 0);

                controls.Add(fadeTimeLabel);

                // The fade time spinner allows 0 to 2000 in steps of 10. The caption states the
                // unit as milliseconds.
                var fadeTimeValue = new IntegerUpDown()
                {
                    Margin = new Thickness(0, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 0,
                    Maximum = 2000,
                    Increment = 10,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(fadeTimeValue, 1);
                fadeTimeValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroFadeAwayTime"), Source = layer.Effect });

                controls.Add(fadeTimeValue);

                row++;

                //Slope
                var slopeLabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Slope:"
                };

                Grid.SetColumn(slopeLabel, 0);

                controls.Add(slopeLabel);

                // Slope is the only fractional setting. It uses a DoubleUpDown from 0 to 5 in
                // steps of 0.1, with its own style key, and binds through
                // DoubleUpDown.ValueProperty.
                var slopeValue = new DoubleUpDown()
                {
                    Margin = new Thickness(0, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 0,
                    Maximum = 5,
                    Increment = 0.1,
                    Style = (Style)FindResource("XctkDoubleUpDownStyle"),
                    Height = 22
                };

                Grid.SetColumn(slopeValue, 1);
                // Links Value to SpectroSlope on layer.Effect.
                slopeValue.SetBinding(DoubleUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SpectroSlope"), Source = layer.Effect });

                controls.Add(slopeValue);

                // This final increment is unused inside the Spectrograph branch, but it keeps
                // row equal to the number of rows built.
                row++;
                #endregion
            }

            

            // This check is separate from the Spectrograph one, but a single Type value can match
            // only one of them. So row starts again at 0 here, and random-light rows begin at
            // the top.
            if (layer.Effect.Type == LayerEffect.RandomLights)
            {
                #region Color A
                // The start colour row puts the caption in column 0 and the toggle in column 1. A
                // colour picker and an Edit button share column 3, and column 2 stays empty.
                var colorALabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Start Colour:"
                };

                Grid.SetColumn(colorALabel, 0);

                controls.Add(colorALabel);

                // This toggle does two jobs. Its IsChecked is bound to RLStartColorSet on
                // layer.Color, and it is also the source for the visibility of the picker and the
                // button below.
                var colAToggle = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Style = (Style)FindResource("ToggleSwitchCheckBoxDefinedRandom")
                };

                Grid.SetColumn(colAToggle, 1);

                // The source here is layer.Color, not layer.Effect. All random-light settings read
                // and write that object.
                colAToggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath("RLStartColorSet"),
                    Source = layer.Color
                });

                controls.Add(colAToggle);

                // The picker opens straight into the colour canvas, with tab headers hidden and
                // its drop-down no wider than 250.
                var colAPalette = new ColorPicker()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle")
                };

                Grid.SetColumn(colAPalette, 3);

                // Links the picker's SelectedColor to RLStartColor on layer.Color.
                colAPalette.SetBinding(ColorPicker.SelectedColorProperty, new Binding()
                {
                    Path = new PropertyPath("RLStartColor"),
                    Source = layer.Color
                });

                // Button.VisibilityProperty is the shared UIElement.VisibilityProperty reached
                // through Button, so it sets the picker's own Visibility. The converter here is
                // the Peripheral_FX.Styles type chosen by the using alias.
                // System.Windows.Controls, also imported, has a class with the same name, and
                // without the alias that name would be ambiguous.
                BindingOperations.SetBinding(colAPalette, Button.VisibilityProperty, new Binding()
                {
                    Source = colAToggle,
                    Path = new PropertyPath(nameof(ToggleButton.IsChecked)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new BooleanToVisibilityConverter()

                });

                controls.Add(colAPalette);

                // The button takes the same cell as the picker. Both read the same IsChecked but
                // through different converters, and those converters decide which of the two
                // shows.
                var colAButton = new Button()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "Edit ->",
                    Style = (Style)FindResource("ButtonStyle"),
                    Height = 22
                };


                Grid.SetColumn(colAButton, 3);

                // Each call creates a new button, so each button gets exactly one subscription to
                // this handler.
                colAButton.Click += StartColorButton_Click;

                // This binding uses InvertedBooleanToVisibilityConverter on the same toggle source
                // as the picker's binding above.
                BindingOperations.SetBinding(colAButton, Button.VisibilityProperty, new Binding()
                {
                    Source = colAToggle,
                    Path = new PropertyPath(nameof(ToggleButton.IsChecked)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new InvertedBooleanToVisibilityConverter()
                });

                controls.Add(colAButton);

                row++;
                #endregion
                #region Color B
                // The end colour row repeats the start colour layout, bound to the End properties
                // and wired to the end-colour click handler.
                var colorBLabel = new Label()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "End Colour:"
                };

                Grid.SetColumn(colorBLabel, 0);

                controls.Add(colorBLabel);

                var colorBToggle = new CheckBox()
                {
                    Margin = new Thickness(4, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Style = (Style)FindResource("ToggleSwitchCheckBoxDefinedRandom")
                };

                Grid.SetColumn(colorBToggle, 1);

                // CheckBox.IsCheckedProperty is the same dependency property as
                // ToggleButton.IsCheckedProperty used for the start toggle, reached through the
                // derived class.
                colorBToggle.SetBinding(CheckBox.IsCheckedProperty, new Binding()
                {
                    Path = new PropertyPath("RLEndColorSet"),
                    Source = layer.Color
                });

                controls.Add(colorBToggle);

                // Built and placed the same way as the start picker, in column 3 of this row.
                var colBPalette = new ColorPicker()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle")
                };

                Grid.SetColumn(colBPalette, 3);

                colBPalette.SetBinding(ColorPicker.SelectedColorProperty, new Binding()
                {
                    Path = new PropertyPath("RLEndColor"),
                    Source = layer.Color
                });

                // Shows or hides the end picker from colorBToggle, through the same Styles
                // converter as the start picker.
                BindingOperations.SetBinding(colBPalette, Button.VisibilityProperty, new Binding()
                {
                    Source = colorBToggle,
                    Path = new PropertyPath(nameof(ToggleButton.IsChecked)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new BooleanToVisibilityConverter()

                });

                controls.Add(colBPalette);

                var colBButton = new Button()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "Edit ->",
                    Style = (Style)FindResource("ButtonStyle"),
                    Height = 22
                };

                Grid.SetColumn(colBButton, 3);

                colBButton.Click += EndColorButton_Click;

                // Controls the end Edit button's visibility from the same toggle, through the
                // inverted converter.
                BindingOperations.SetBinding(colBButton, Button.VisibilityProperty, new Binding()
                {
                    Source = colorBToggle,
                    Path = new PropertyPath(nameof(ToggleButton.IsChecked)),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new InvertedBooleanToVisibilityConverter()
                });

                controls.Add(colBButton);

                row++;

                #endregion
                #region Solid Time
                // In the solid time row, the value sits in column 3, leaving columns 1 and 2
                // empty, which lines it up under the colour pickers above.
                var solidTimeLabel = new Label()
                {
                    Margin = new Thickness(5, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Solid Time:"
                };

                Grid.SetColumn(solidTimeLabel, 0);

                controls.Add(solidTimeLabel);



                // Solid time allows 0 to 60000 in steps of 100.
                var solidTimeValue = new IntegerUpDown()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 0,
                    Maximum = 60000,
                    Increment = 100,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                solidTimeValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("RLSolidTime"), Source = layer.Color });

                // The column is set after the binding here, the reverse of the spectrograph rows.
                // The two steps are independent, so either order gives the same control.
                Grid.SetColumn(solidTimeValue, 3);

                controls.Add(solidTimeValue);

                row++;
                #endregion
                #region Fade Time
                // fadeTimeLabel and fadeTimeValue also exist in the spectrograph branch. That is
                // legal because each if block is its own scope, and the two sets never exist in
                // one call.
                var fadeTimeLabel = new Label()
                {
                    Margin = new Thickness(5, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Fade Time:"
                };

                Grid.SetColumn(fadeTimeLabel, 0);

                controls.Add(fadeTimeLabel);

                // Fade time has the same range and step as solid time, 0 to 60000 by 100, and is
                // also placed in column 3.
                var fadeTimeValue = new IntegerUpDown()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 0,
                    Maximum = 60000,
                    Increment = 100,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                // Links Value to RLFadeTime on layer.Color.
                fadeTimeValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("RLFadeTime"), Source = layer.Color });

                Grid.SetColumn(fadeTimeValue, 3);

                controls.Add(fadeTimeValue);

                row++;
                #endregion
                #region Frame Buffer
                // The last row reads as one phrase across the grid: "New Light Each" in column 0,
                // the number in column 1, and "Frames" in columns 2 and 3.
                var frameBufferLabel = new Label()
                {
                    Margin = new Thickness(5, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "New Light Each"
                };

                Grid.SetColumn(frameBufferLabel, 0);

                controls.Add(frameBufferLabel);

                // The minimum of 1 keeps this spinner from producing 0. Its range is 1 to 60 in
                // steps of 1.
                var frameBufferValue = new IntegerUpDown()
                {
                    Margin = new Thickness(5, row * 24 + 2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Minimum = 1,
                    Maximum = 60,
                    Increment = 1,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Height = 22
                };

                // Links Value to RLLightFrame on layer.Color.
                frameBufferValue.SetBinding(IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("RLLightFrame"), Source = layer.Color });

                Grid.SetColumn(frameBufferValue, 1);

                controls.Add(frameBufferValue);

                // No increment follows this last row, so row ends one short of the row count in
                // this branch.
                var frameBufferLabel2 = new Label()
                {
                    Margin = new Thickness(5, row * 24, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Frames"
                };

                Grid.SetColumn(frameBufferLabel2, 2);
                // The trailing label spans columns 2 and 3 and is left aligned, so "Frames" starts
                // right after the spinner.
                Grid.SetColumnSpan(frameBufferLabel2, 2);

                controls.Add(frameBufferLabel2);
                #endregion
            }

            


            // The count depends only on the type. A spectrograph layer gives 20 controls over 7
            // rows, a random-lights layer gives 15 controls over 5 rows, and any other type gives
            // an empty list.
            return controls;
        }
    }
}
