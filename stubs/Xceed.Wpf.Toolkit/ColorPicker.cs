// Stands in for the Extended WPF Toolkit's ColorPicker control (and its ColorMode enum). It is not
// the toolkit.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Which kind of chooser the picker would open; kept for callers, it changes nothing here.</summary>
    public enum ColorMode
    {
        ColorPalette,
        ColorCanvas
    }

    /// <summary>
    /// A colour swatch beside a text box showing the colour as "#AARRGGBB". Typing any colour
    /// ColorConverter reads ("#F00", "#80FF0000", "Red") and pressing Enter or leaving the box sets
    /// SelectedColor; text that does not parse reverts.
    /// </summary>
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedColorChanged));

        public static readonly DependencyProperty ColorModeProperty = DependencyProperty.Register(
            nameof(ColorMode), typeof(ColorMode), typeof(ColorPicker),
            new FrameworkPropertyMetadata(ColorMode.ColorPalette));

        public static readonly DependencyProperty MaxDropDownWidthProperty = DependencyProperty.Register(
            nameof(MaxDropDownWidth), typeof(double), typeof(ColorPicker),
            new FrameworkPropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty ShowTabHeadersProperty = DependencyProperty.Register(
            nameof(ShowTabHeaders), typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(true));

        private static readonly ControlTemplate SharedTemplate = StandInParts.CreateTemplate(typeof(ColorPicker));

        private readonly Border swatch;
        private readonly TextBox textBox;

        static ColorPicker()
        {
            BorderThicknessProperty.OverrideMetadata(typeof(ColorPicker),
                new FrameworkPropertyMetadata(new Thickness(1)));
        }

        public ColorPicker()
        {
            Template = SharedTemplate;

            swatch = new Border()
            {
                Width = 28,
                Margin = new Thickness(2),
                BorderThickness = new Thickness(1)
            };
            swatch.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });

            textBox = StandInParts.CreateTextBox(this);
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            textBox.LostKeyboardFocus += (s, e) => Commit();

            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(textBox, 1);
            root.Children.Add(swatch);
            root.Children.Add(textBox);
            Content = root;

            ShowColor();
        }

        /// <summary>The colour shown, or null for none (an empty swatch and box).</summary>
        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorMode ColorMode
        {
            get { return (ColorMode)GetValue(ColorModeProperty); }
            set { SetValue(ColorModeProperty, value); }
        }

        public double MaxDropDownWidth
        {
            get { return (double)GetValue(MaxDropDownWidthProperty); }
            set { SetValue(MaxDropDownWidthProperty, value); }
        }

        public bool ShowTabHeaders
        {
            get { return (bool)GetValue(ShowTabHeadersProperty); }
            set { SetValue(ShowTabHeadersProperty, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ShowColor();
        }

        /// <summary>Fills the swatch with the colour and writes it as "#AARRGGBB".</summary>
        private void ShowColor()
        {
            Color? color = SelectedColor;
            swatch.Background = color.HasValue ? new SolidColorBrush(color.Value) : Brushes.Transparent;
            textBox.Text = color.HasValue ? color.Value.ToString() : "";
        }

        /// <summary>Takes typed text into SelectedColor if it names a colour, then shows the result.</summary>
        private void Commit()
        {
            string text = textBox.Text.Trim();
            Color? color = SelectedColor;
            if (text != (color.HasValue ? color.Value.ToString() : ""))
            {
                try
                {
                    if (ColorConverter.ConvertFromString(text) is Color typed)
                    {
                        SelectedColor = typed;
                    }
                }
                catch (FormatException)
                {
                    // Not a colour: the text reverts below.
                }
                catch (NotSupportedException)
                {
                }
            }
            ShowColor();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
        }
    }
}
