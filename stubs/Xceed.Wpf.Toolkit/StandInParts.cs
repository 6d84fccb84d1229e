// Shared parts of this small stand-in for the Extended WPF Toolkit controls. It is not the toolkit.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Builds the pieces the stand-in controls share: their template and their text box.
    /// </summary>
    internal static class StandInParts
    {
        /// <summary>
        /// A template drawing the control's Background, BorderBrush, BorderThickness and Padding
        /// around its content, which always stretches (HorizontalContentAlignment is left to the
        /// text inside).
        /// </summary>
        internal static ControlTemplate CreateTemplate(System.Type owner)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            border.AppendChild(presenter);

            return new ControlTemplate(owner) { VisualTree = border };
        }

        /// <summary>
        /// A borderless, see-through text box whose text and caret take the owner's Foreground.
        /// </summary>
        internal static TextBox CreateTextBox(Control owner)
        {
            var textBox = new TextBox()
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(2, 0, 2, 0)
            };

            textBox.SetBinding(Control.ForegroundProperty, new Binding("Foreground") { Source = owner });
            textBox.SetBinding(TextBoxBase.CaretBrushProperty, new Binding("Foreground") { Source = owner });
            return textBox;
        }
    }
}
