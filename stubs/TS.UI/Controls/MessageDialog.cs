// Stand-in for the host UI library's MessageDialog (TS.UI.Controls): a modal window showing its
// content above a row of buttons; a button made by CreateCloseDialogButton sets the result and closes.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TS.UI.Controls
{
    public enum MessageBoxButton
    {
        OK,
        YesNo
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Yes,
        No
    }

    public class MessageDialog : ModernWindow
    {
        public MessageDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            var buttons = new FrameworkElementFactory(typeof(ItemsControl));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Buttons") { RelativeSource = RelativeSource.TemplatedParent });
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(panel));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.MarginProperty, new Thickness(16));
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(Panel.BackgroundProperty, SystemColors.WindowBrush);
            root.AppendChild(buttons);
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(MessageDialog)) { VisualTree = root };
        }

        public IEnumerable<Button> Buttons { get; set; }

        public MessageBoxResult MessageBoxResult { get; private set; }

        public MessageBoxImage Image { get; private set; }

        public Button CreateCloseDialogButton(string content, bool isDefault, bool isCancel, MessageBoxResult result)
        {
            var button = new Button { Content = content, IsDefault = isDefault, IsCancel = isCancel, MinWidth = 80, Margin = new Thickness(8) };
            button.Click += (s, e) =>
            {
                MessageBoxResult = result;
                Close();
            };
            return button;
        }

        public void SetIcon(MessageBoxImage image)
        {
            Image = image;
        }

        protected virtual void SetButtonStyle(MessageBoxButton button)
        {
        }
    }

    public class BBCodeBlock : TextBlock
    {
        public string BBCode
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
