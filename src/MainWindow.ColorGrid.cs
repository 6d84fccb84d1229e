/*
 * Builds the editor rows for one lighting layer's color settings as a flat list of WPF controls,
 * each label followed by its editor, laid out for a two-column grid. The layer's effect and color
 * type decide which rows appear. A RandomLights effect forces the color type to Random and yields
 * no rows. Any other effect starts with a color type selector, followed by the fields that type
 * uses. Each editor is bound to a property of layer.Color, and a running row count sets each
 * control's top margin in 24-pixel steps, so the caller only has to add the returned controls to a
 * grid.
 */
using Microsoft.Win32;
using NAudio.Wave;
using Peripheral_FX.Engine;
using static Peripheral_FX.Engine.XmlProfile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Schema;

namespace Peripheral_FX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the label and editor controls for one layer's color settings in display order,
        /// each label immediately followed by its editor. The local count is the row index: each
        /// row adds one, and its top margin is count * 24. For example, a Gradient layer yields
        /// five rows (Effect, Color, Color 2, Direction, Center). That is ten controls, with the
        /// last label at a top margin of 96 and its editor at 98.
        /// </summary>
        private List<Control> ColorGridBuilder(ref ProfileDevice.ProfileDeviceLayer layer)
        {
            // Controls are appended label first, editor second, so the list always has an even
            // length and the item at index 2n+1 is the editor for the label at 2n.
            List<Control> controls = new List<Control>();
            // Row counter that advances only after a full label and editor pair has been added, so
            // its final value equals the number of rows built.
            int count = 0;
            // For a RandomLights effect no color type selector is built. The type is set to Random
            // instead, and no later branch tests for Random, so the method returns an empty list
            // with count still at 0.
            if (layer.Effect.Type == LayerEffect.RandomLights)
            {
                // This assignment changes the layer's stored color type as a side effect of
                // building the UI, so whatever color type was chosen before is replaced by Random
                // when a RandomLights layer is displayed.
                layer.Color.Type = LayerColor.Random;
            }
            else
            {
                //Color Type
                Label labelColorType = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Effect: "
                };
                // Column 0 holds the labels, right-aligned so their text sits against the editors
                // in column 1. No row is set on any control, so all of them share the grid's
                // default row and are placed vertically only by their top margins.
                Grid.SetColumn(labelColorType, 0);
                controls.Add(labelColorType);

                // Each editor's top margin is 2 pixels below its label's and its left margin is 5
                // pixels. Its height of 22 keeps it inside the 24-pixel step between rows.
                ComboBox listColorType = new ComboBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(listColorType, 1);
                // Eight color types are offered here. Random is not among them, so it can only be
                // reached through the RandomLights branch above.
                listColorType.Items.Add(LayerColor.Breathe);
                listColorType.Items.Add(LayerColor.Cycle);
                listColorType.Items.Add(LayerColor.Gradient);
                listColorType.Items.Add(LayerColor.Rainbow);
                listColorType.Items.Add(LayerColor.Solid);
                listColorType.Items.Add(LayerColor.Spiral);
                listColorType.Items.Add(LayerColor.Swipe);
                listColorType.Items.Add(LayerColor.WindowsAccent);
                // SelectedItem is bound to layer.Color.Type, so the items must be the same
                // LayerColor values that property holds for the current type to show as selected.
                // Every binding in this method uses the object layer.Color holds at build time as
                // its fixed Source. Replacing layer.Color afterwards therefore does not retarget
                // these controls.
                listColorType.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Path = new PropertyPath("Type"), Source = layer.Color });
                // The handler is subscribed after SetBinding, so the selection the binding applies
                // when it first evaluates is made before the handler is attached. The rows built
                // below depend only on the color type read while this method runs.
                listColorType.SelectionChanged += new SelectionChangedEventHandler(ColorEffectListBox_SelectionChanged);
                controls.Add(listColorType);
                count++;
            }
            //Solid
            if (layer.Color.Type == LayerColor.Solid || layer.Color.Type == LayerColor.Gradient)
            {
                // Solid and Gradient share this primary color row, bound to layer.Color.Color.
                // Gradient then adds a second color row right after it.
                Label labelSolidColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Color: "
                };
                Grid.SetColumn(labelSolidColor, 0);
                controls.Add(labelSolidColor);

                // ColorCanvas mode with tab headers hidden gives the drop-down a single color
                // canvas, capped at 250 pixels wide. Every color picker in this method uses these
                // same settings.
                Xceed.Wpf.Toolkit.ColorPicker colorSolidColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorSolidColor, 1);
                // Bound to Color. For a Gradient layer this is the first of two colors, with
                // Color2 bound in the next row.
                colorSolidColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("Color"), Source = layer.Color });
                controls.Add(colorSolidColor);
                count++;
            }
            //Gradient Color
            if (layer.Color.Type == LayerColor.Gradient)
            {
                // The Color 2 row appears only for Gradient and follows the first color row, so it
                // is always row 2 when present.
                Label labelGradientColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Color 2: "
                };
                Grid.SetColumn(labelGradientColor, 0);
                controls.Add(labelGradientColor);

                Xceed.Wpf.Toolkit.ColorPicker colorGradientColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorGradientColor, 1);
                // Color2 is exposed by this method only for Gradient layers; no other color type
                // shows an editor for it.
                colorGradientColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("Color2"), Source = layer.Color });
                controls.Add(colorGradientColor);
                count++;
            }

            //Type: Gradient, Rainbow, Spiral
            if (layer.Color.Type == LayerColor.Gradient || layer.Color.Type == LayerColor.Rainbow || layer.Color.Type == LayerColor.Spiral)
            {
                // Direction row, shown for Gradient, Rainbow and Spiral. It is built before
                // Duration and Opacity, so it is row 1 for Rainbow and Spiral and row 3 for
                // Gradient, after Effect, Color and Color 2.
                Label labelRainbowDirection = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Direction: "
                };
                Grid.SetColumn(labelRainbowDirection, 0);
                controls.Add(labelRainbowDirection);

                ComboBox listRainbowDirection = new ComboBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(listRainbowDirection, 1);
                // The items are plain strings, so the bound Direction value has to equal one of
                // these strings for it to show as selected.
                listRainbowDirection.Items.Add("Right");
                listRainbowDirection.Items.Add("Left");
                // Up and Down are offered only for Gradient and Rainbow. A Spiral layer gets just
                // Right and Left, so its list has two items instead of four.
                if (layer.Color.Type == LayerColor.Gradient || layer.Color.Type == LayerColor.Rainbow)
                {
                    listRainbowDirection.Items.Add("Up");
                    listRainbowDirection.Items.Add("Down");
                }
                // The binding is set after the items are added, so the current Direction is
                // matched against an already populated list.
                listRainbowDirection.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Path = new PropertyPath("Direction"), Source = layer.Color });
                controls.Add(listRainbowDirection);
                count++;
            }

            //Type: Cycle, Rainbow, Spiral
            if (layer.Color.Type == LayerColor.Cycle || layer.Color.Type == LayerColor.Rainbow || layer.Color.Type == LayerColor.Spiral)
            {
                // Duration row, shared by Cycle, Rainbow and Spiral. Cycle has no Direction row,
                // so for Cycle this lands on row 1, right after the Effect selector.
                Label labelRainbowDuration = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Duration: "
                };
                Grid.SetColumn(labelRainbowDuration, 0);
                controls.Add(labelRainbowDuration);

                TextBox txtRainbowDuration = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtRainbowDuration, 1);
                // With UpdateSourceTrigger.PropertyChanged the text is pushed to
                // layer.Color.Duration on every keystroke, not when the box loses focus.
                // Intermediate input, such as an empty box, therefore reaches the binding while
                // the user is still typing.
                txtRainbowDuration.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("Duration"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtRainbowDuration);
                count++;
            }

            //Type: Cycle, Rainbow, Spiral
            if (layer.Color.Type == LayerColor.Cycle || layer.Color.Type == LayerColor.Rainbow || layer.Color.Type == LayerColor.Spiral)
            {
                // Opacity row for the same three types as Duration. It sits in a separate if with
                // an identical condition, which keeps Duration directly above Opacity in the
                // layout.
                Label labelRainbowOpacity = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Opacity: "
                };
                Grid.SetColumn(labelRainbowOpacity, 0);
                controls.Add(labelRainbowOpacity);

                // The slider runs from 0 to 255, and no snapping to ticks is set, so its double
                // Value can land between whole numbers.
                Slider sliderRainbowOpacity = new Slider()
                {
                    Minimum = 0,
                    Maximum = 255,
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    Height = 22,
                };
                Grid.SetColumn(sliderRainbowOpacity, 1);
                // The PropertyChanged trigger sends each slider movement to layer.Color.Opacity
                // immediately.
                sliderRainbowOpacity.SetBinding(Slider.ValueProperty, new Binding() { Path = new PropertyPath("Opacity"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(sliderRainbowOpacity);
                count++;
            }

            //Type: Rainbow, Spiral, Gradient
            if (layer.Color.Type == LayerColor.Rainbow || layer.Color.Type == LayerColor.Spiral || layer.Color.Type == LayerColor.Gradient)
            {
                // Center row for Rainbow, Spiral and Gradient, built after Direction, Duration and
                // Opacity. It ends up on row 4 for all three. Rainbow and Spiral reach it through
                // Effect, Direction, Duration and Opacity, and Gradient through Effect, Color,
                // Color 2 and Direction.
                Label labelRainbowCenter = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Center: "
                };
                Grid.SetColumn(labelRainbowCenter, 0);
                controls.Add(labelRainbowCenter);

                ComboBox listRainbowCenter = new ComboBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(listRainbowCenter, 1);
                // Like Direction, Center is bound to a string that must equal Device or Selection
                // for the list to show it.
                listRainbowCenter.Items.Add("Device");
                listRainbowCenter.Items.Add("Selection");
                // The Center binding is set after both items are added, for the same reason as the
                // Direction list.
                listRainbowCenter.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Path = new PropertyPath("Center"), Source = layer.Color });
                controls.Add(listRainbowCenter);
                count++;
            }

            //Breathe
            if (layer.Color.Type == LayerColor.Breathe)
            {
                //First Color
                Label labelBFColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "First Color: "
                };
                // Breathe builds five rows in a fixed sequence: first color, first color duration,
                // transition duration, second color duration, then second color. With the Effect
                // row that makes six rows and twelve controls. The last label sits at a top margin
                // of 5 * 24 = 120 and its editor at 122.
                Grid.SetColumn(labelBFColor, 0);
                controls.Add(labelBFColor);

                // The first Breathe color uses the same picker settings as the Solid and Gradient
                // colors.
                Xceed.Wpf.Toolkit.ColorPicker colorListBFColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorListBFColor, 1);
                // Breathe's colors are bound to BColor1 and BColor2, not to the Color and Color2
                // properties the Solid and Gradient rows use.
                colorListBFColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("BColor1"), Source = layer.Color });
                controls.Add(colorListBFColor);
                count++;

                //First Color Duration
                Label labelBDuration = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "First Color Duration: "
                };
                // The first duration row follows the first color, which puts it on row 2 after the
                // Effect selector and First Color.
                Grid.SetColumn(labelBDuration, 0);
                controls.Add(labelBDuration);

                TextBox txtBDuration = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtBDuration, 1);
                // All three Breathe duration boxes use the PropertyChanged trigger, so BDuration1,
                // BDurationT and BDuration2 each receive the text as it is typed.
                txtBDuration.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("BDuration1"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtBDuration);
                count++;

                //Effect Transition Duration
                Label labelBTDuration = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Transition Duration: "
                };
                Grid.SetColumn(labelBTDuration, 0);
                controls.Add(labelBTDuration);

                TextBox txtBTDuration = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtBTDuration, 1);
                // Bound to BDurationT under the Transition Duration label. It is free text, so
                // nothing in this method limits its range or format.
                txtBTDuration.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("BDurationT"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtBTDuration);
                count++;

                //Second Color Duration
                Label labelBDurationSecond = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Second Color Duration: "
                };
                Grid.SetColumn(labelBDurationSecond, 0);
                controls.Add(labelBDurationSecond);

                TextBox txtBDurationSecond = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtBDurationSecond, 1);
                // The second color's duration row comes before the second color itself, while the
                // first color comes before its duration. Rows for the two colors therefore do not
                // follow the same color-then-duration pattern.
                txtBDurationSecond.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("BDuration2"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtBDurationSecond);
                count++;

                Label labelSBColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Second Color: "
                };
                Grid.SetColumn(labelSBColor, 0);
                controls.Add(labelSBColor);

                Xceed.Wpf.Toolkit.ColorPicker colorListSBColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorListSBColor, 1);
                // Last Breathe row, bound to BColor2 and placed at row 5.
                colorListSBColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("BColor2"), Source = layer.Color });
                controls.Add(colorListSBColor);
                count++;
            }

            //Swipe
            if (layer.Color.Type == LayerColor.Swipe)
            {
                //First Color
                Label labelSFnColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "First Color: "
                };
                // Swipe builds eight rows: three colors, then duration, delay, style, bar width
                // and edge width. With the Effect row that makes nine rows and eighteen controls.
                // The last editor sits at a top margin of 8 * 24 + 2 = 194.
                Grid.SetColumn(labelSFnColor, 0);
                controls.Add(labelSFnColor);

                Xceed.Wpf.Toolkit.ColorPicker colorSFnColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorSFnColor, 1);
                // The first Swipe color binds SColor1. The three Swipe colors have properties of
                // their own rather than sharing Color, BColor1 or BColor2.
                colorSFnColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("SColor1"), Source = layer.Color });
                controls.Add(colorSFnColor);
                count++;

                //Swipe Color
                Label labelSBEffColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Swipe Color: "
                };
                Grid.SetColumn(labelSBEffColor, 0);
                controls.Add(labelSBEffColor);

                Xceed.Wpf.Toolkit.ColorPicker colorSBEffColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorSBEffColor, 1);
                // SColorB is bound under the Swipe Color label and sits between the first and
                // second Swipe colors in the layout.
                colorSBEffColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("SColorB"), Source = layer.Color });
                controls.Add(colorSBEffColor);
                count++;

                //Secound Color
                Label labelSSColor = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Second Color: "
                };
                Grid.SetColumn(labelSSColor, 0);
                controls.Add(labelSSColor);

                Xceed.Wpf.Toolkit.ColorPicker colorSSColor = new Xceed.Wpf.Toolkit.ColorPicker()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorCanvas,
                    MaxDropDownWidth = 250,
                    ShowTabHeaders = false,
                    Style = (Style)FindResource("XctkColorPickerStyle"),
                };
                Grid.SetColumn(colorSSColor, 1);
                // The second Swipe color binds SColor2 and lands on row 3.
                colorSSColor.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, new Binding() { Path = new PropertyPath("SColor2"), Source = layer.Color });
                controls.Add(colorSSColor);
                count++;

                //Duration
                Label labelSDuration = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Duration: "
                };
                Grid.SetColumn(labelSDuration, 0);
                controls.Add(labelSDuration);

                TextBox txtSDuration = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtSDuration, 1);
                // Duration and Delay use the PropertyChanged trigger like the other text fields,
                // so SDuration and SDelay receive each edit as it is typed.
                txtSDuration.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("SDuration"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtSDuration);
                count++;

                //Delay
                Label labelSDelay = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Delay: "
                };
                Grid.SetColumn(labelSDelay, 0);
                controls.Add(labelSDelay);

                TextBox txtSDelay = new TextBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("TextBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(txtSDelay, 1);
                // Delay sits on row 5 for Swipe, after Effect, First Color, Swipe Color, Second
                // Color and Duration, at a top margin of 120.
                txtSDelay.SetBinding(TextBox.TextProperty, new Binding() { Path = new PropertyPath("SDelay"), Source = layer.Color, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                controls.Add(txtSDelay);
                count++;

                //Style
                Label labelSStyle = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Style: "
                };
                Grid.SetColumn(labelSStyle, 0);
                controls.Add(labelSStyle);

                ComboBox listSStyle = new ComboBox()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Style = (Style)FindResource("ComboBoxStyle"),
                    Height = 22,
                };
                Grid.SetColumn(listSStyle, 1);
                // Style offers Bounce or Straight as strings, and SStyle must hold one of them for
                // a selection to show.
                listSStyle.Items.Add("Bounce");
                listSStyle.Items.Add("Straight");
                // The binding comes after both items are added, matching the order used for the
                // other combo boxes.
                listSStyle.SetBinding(ComboBox.SelectedItemProperty, new Binding() { Path = new PropertyPath("SStyle"), Source = layer.Color });
                controls.Add(listSStyle);
                count++;

                //Bar Width
                Label labelSBarWidth = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Bar Width: "
                };
                Grid.SetColumn(labelSBarWidth, 0);
                controls.Add(labelSBarWidth);

                // Spinning changes the bar width by 10 within the range 0 to 500.
                Xceed.Wpf.Toolkit.IntegerUpDown numericSBarWidth = new Xceed.Wpf.Toolkit.IntegerUpDown()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Minimum = 0,
                    Maximum = 500,
                    Increment = 10,
                };
                Grid.SetColumn(numericSBarWidth, 1);
                // This binding sets no UpdateSourceTrigger, unlike the text boxes, so SBarWidth
                // follows the control's default update timing.
                numericSBarWidth.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SBarWidth"), Source = layer.Color });
                controls.Add(numericSBarWidth);
                count++;

                //Edge Width
                Label labelSEdgeWidth = new Label()
                {
                    Margin = new Thickness(0, count * 24, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("LabelStyle"),
                    Content = "Edge Width: "
                };
                Grid.SetColumn(labelSEdgeWidth, 0);
                controls.Add(labelSEdgeWidth);

                // Edge width uses the same 0 to 500 range and step of 10 as bar width, and it is
                // the last Swipe row.
                Xceed.Wpf.Toolkit.IntegerUpDown numericSEdgeWidth = new Xceed.Wpf.Toolkit.IntegerUpDown()
                {
                    Margin = new Thickness(5, (count * 24) + 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Style = (Style)FindResource("IntegerUpDownStyle"),
                    Minimum = 0,
                    Maximum = 500,
                    Increment = 10,
                };
                Grid.SetColumn(numericSEdgeWidth, 1);
                numericSEdgeWidth.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, new Binding() { Path = new PropertyPath("SEdgeWidth"), Source = layer.Color });
                controls.Add(numericSEdgeWidth);
                count++;
            }

            // The list is returned even when it is empty, which is the RandomLights case. None of
            // the new controls has a parent yet, so they are ready to be added to a grid.
            return controls;
        }
    }
}
