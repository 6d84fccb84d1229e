// Shared body of the IntegerUpDown and DoubleUpDown stand-ins for the Extended WPF Toolkit
// controls of those names. It is not the toolkit.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box with up and down buttons. Subclasses own the value: they format it, parse typed
    /// text into it and step it. Typed text is committed on Enter, on leaving the box or on a
    /// button click; text that does not parse reverts to the current value.
    /// </summary>
    public abstract class UpDownBase : UserControl
    {
        private static readonly ControlTemplate SharedTemplate = StandInParts.CreateTemplate(typeof(UpDownBase));

        private readonly TextBox textBox;

        static UpDownBase()
        {
            // Numbers read right-aligned unless a caller says otherwise.
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(UpDownBase),
                new FrameworkPropertyMetadata(HorizontalAlignment.Right));
            BorderThicknessProperty.OverrideMetadata(typeof(UpDownBase),
                new FrameworkPropertyMetadata(new Thickness(1)));
        }

        protected UpDownBase()
        {
            Template = SharedTemplate;

            textBox = StandInParts.CreateTextBox(this);
            textBox.TextAlignment = ToTextAlignment(HorizontalContentAlignment);
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            textBox.LostKeyboardFocus += (s, e) => Commit();

            var buttons = new Grid() { Width = 16 };
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            RepeatButton up = CreateButton("M0,4 L3.5,0 L7,4 Z", 1);
            RepeatButton down = CreateButton("M0,0 L3.5,4 L7,0 Z", -1);
            Grid.SetRow(down, 1);
            buttons.Children.Add(up);
            buttons.Children.Add(down);

            var root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition());
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            Grid.SetColumn(buttons, 1);
            root.Children.Add(textBox);
            root.Children.Add(buttons);
            Content = root;
        }

        /// <summary>The current value as text, or "" when there is none.</summary>
        protected abstract string FormatValue();

        /// <summary>Sets the value from typed text if it parses; otherwise leaves it alone.</summary>
        protected abstract void ParseValue(string text);

        /// <summary>Moves the value one increment up (+1) or down (-1), within the bounds.</summary>
        protected abstract void Step(int direction);

        /// <summary>Shows the current value in the text box (subclasses call this when it changes).</summary>
        protected void RefreshText()
        {
            textBox.Text = FormatValue();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == HorizontalContentAlignmentProperty && textBox != null)
            {
                textBox.TextAlignment = ToTextAlignment((HorizontalAlignment)e.NewValue);
            }
        }

        /// <summary>Takes typed text into the value (if it changed), then shows the result.</summary>
        private void Commit()
        {
            string text = textBox.Text.Trim();
            if (text != FormatValue())
            {
                ParseValue(text);
            }
            RefreshText();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
                e.Handled = true;
            }
        }

        /// <summary>An unfocusable repeat button showing an arrow in the control's Foreground.</summary>
        private RepeatButton CreateButton(string arrow, int direction)
        {
            var path = new Path()
            {
                Data = Geometry.Parse(arrow),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            path.SetBinding(Shape.FillProperty, new Binding("Foreground") { Source = this });

            var button = new RepeatButton()
            {
                Content = path,
                Focusable = false,
                IsTabStop = false,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0)
            };
            button.SetBinding(BackgroundProperty, new Binding("Background") { Source = this });
            button.Click += (s, e) =>
            {
                Commit();
                Step(direction);
            };
            return button;
        }

        private static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
        {
            return alignment == HorizontalAlignment.Left ? TextAlignment.Left
                : alignment == HorizontalAlignment.Center ? TextAlignment.Center
                : TextAlignment.Right;
        }
    }
}
