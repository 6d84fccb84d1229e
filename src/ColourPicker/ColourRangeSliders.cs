using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColourPicker
{
    /// <summary>
    /// Picks a colour range: a lower and an upper bound for each channel A, R, G and B, on one
    /// slider each (0..255). LowerColor and UpperColor follow the sliders and the sliders follow
    /// them; both bind two-way by default. Dragging a lower bound above its upper bound pushes the
    /// upper bound along, and the reverse, so the range never inverts from the sliders.
    /// </summary>
    public class ColourRangeSliders : UserControl
    {
        public static readonly DependencyProperty LowerColorProperty = DependencyProperty.Register(
            nameof(LowerColor), typeof(Color), typeof(ColourRangeSliders),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 0, 0, 0),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public static readonly DependencyProperty UpperColorProperty = DependencyProperty.Register(
            nameof(UpperColor), typeof(Color), typeof(ColourRangeSliders),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 255, 255, 255),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        private static readonly string[] ChannelNames = { "A", "R", "G", "B" };

        // Index = channel (0 A, 1 R, 2 G, 3 B).
        private readonly Slider[] lowerSliders = new Slider[4];
        private readonly Slider[] upperSliders = new Slider[4];

        private readonly Rectangle lowerSwatch;
        private readonly Rectangle upperSwatch;

        // True while colours are copied into the sliders, so their change events write nothing back.
        private bool updatingSliders;

        public ColourRangeSliders()
        {
            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(32) });
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(32) });
            for (int row = 0; row < 6; row++)
            {
                root.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

            AddText(root, "Lower", 0, 1);
            AddText(root, "Upper", 0, 3);

            for (int channel = 0; channel < 4; channel++)
            {
                int row = channel + 1;
                AddText(root, ChannelNames[channel], row, 0);
                lowerSliders[channel] = AddSlider(root, row, 1);
                upperSliders[channel] = AddSlider(root, row, 3);
            }

            lowerSwatch = AddSwatch(root, 1);
            upperSwatch = AddSwatch(root, 3);

            for (int channel = 0; channel < 4; channel++)
            {
                int c = channel;
                lowerSliders[c].ValueChanged += (s, e) => SliderChanged(c, true);
                upperSliders[c].ValueChanged += (s, e) => SliderChanged(c, false);
            }

            Content = root;
            ShowColors();
        }

        /// <summary>The lower bound of every channel.</summary>
        public Color LowerColor
        {
            get { return (Color)GetValue(LowerColorProperty); }
            set { SetValue(LowerColorProperty, value); }
        }

        /// <summary>The upper bound of every channel.</summary>
        public Color UpperColor
        {
            get { return (Color)GetValue(UpperColorProperty); }
            set { SetValue(UpperColorProperty, value); }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColourRangeSliders)d).ShowColors();
        }

        /// <summary>Copies both colours into the sliders and swatches.</summary>
        private void ShowColors()
        {
            updatingSliders = true;
            byte[] lower = Channels(LowerColor);
            byte[] upper = Channels(UpperColor);
            for (int channel = 0; channel < 4; channel++)
            {
                lowerSliders[channel].Value = lower[channel];
                upperSliders[channel].Value = upper[channel];
            }
            updatingSliders = false;

            lowerSwatch.Fill = new SolidColorBrush(LowerColor);
            upperSwatch.Fill = new SolidColorBrush(UpperColor);
        }

        /// <summary>
        /// A slider moved: keeps the channel's lower bound at or below its upper bound by moving
        /// the other slider, then writes both colours from the sliders.
        /// </summary>
        private void SliderChanged(int channel, bool lowerMoved)
        {
            if (updatingSliders)
            {
                return;
            }

            updatingSliders = true;
            if (lowerMoved && lowerSliders[channel].Value > upperSliders[channel].Value)
            {
                upperSliders[channel].Value = lowerSliders[channel].Value;
            }
            else if (!lowerMoved && upperSliders[channel].Value < lowerSliders[channel].Value)
            {
                lowerSliders[channel].Value = upperSliders[channel].Value;
            }
            updatingSliders = false;

            // Both colours are read before either is set: each assignment calls ShowColors, which
            // copies both properties back into the sliders.
            Color lower = FromSliders(lowerSliders);
            Color upper = FromSliders(upperSliders);
            LowerColor = lower;
            UpperColor = upper;
        }

        private static byte[] Channels(Color color)
        {
            return new byte[] { color.A, color.R, color.G, color.B };
        }

        private static Color FromSliders(Slider[] sliders)
        {
            return Color.FromArgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value, (byte)sliders[3].Value);
        }

        private static void AddText(Grid grid, string text, int row, int column)
        {
            var textBlock = new TextBlock()
            {
                Text = text,
                Margin = new Thickness(4, 2, 4, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(textBlock, row);
            Grid.SetColumn(textBlock, column);
            grid.Children.Add(textBlock);
        }

        /// <summary>A whole-number 0..255 slider with its value shown in the next column.</summary>
        private static Slider AddSlider(Grid grid, int row, int column)
        {
            var slider = new Slider()
            {
                Minimum = 0,
                Maximum = 255,
                SmallChange = 1,
                LargeChange = 16,
                IsSnapToTickEnabled = true,
                TickFrequency = 1,
                Margin = new Thickness(4, 2, 4, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(slider, row);
            Grid.SetColumn(slider, column);
            grid.Children.Add(slider);

            var value = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Right
            };
            value.SetBinding(TextBlock.TextProperty, new Binding("Value") { Source = slider, StringFormat = "0" });
            Grid.SetRow(value, row);
            Grid.SetColumn(value, column + 1);
            grid.Children.Add(value);

            return slider;
        }

        /// <summary>A strip under a column of sliders showing that bound's colour.</summary>
        private static Rectangle AddSwatch(Grid grid, int column)
        {
            var swatch = new Rectangle()
            {
                Height = 16,
                Margin = new Thickness(4, 4, 4, 2),
                Stroke = Brushes.Gray,
                StrokeThickness = 1
            };
            Grid.SetRow(swatch, 5);
            Grid.SetColumn(swatch, column);
            grid.Children.Add(swatch);
            return swatch;
        }
    }
}
