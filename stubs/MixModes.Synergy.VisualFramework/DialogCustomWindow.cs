// Stand-in for MixModes Synergy (MixModes.Synergy.VisualFramework): the dialog window base. Its caption
// close button calls OnDialogCustomWindowCloseClick, which by default only hides the dialog, so the one
// instance can be shown again.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shell;

namespace MixModes.Synergy.VisualFramework.Windows
{
    public class DialogCustomWindow : CustomWindow
    {
        public DialogCustomWindow()
        {
            // The own caption replaces the system one, whose close button would close the window for good.
            WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 28, GlassFrameThickness = new Thickness(0) });

            var close = new FrameworkElementFactory(typeof(TextBlock));
            close.SetValue(TextBlock.TextProperty, "\u2715");
            close.SetValue(TextBlock.PaddingProperty, new Thickness(10, 5, 10, 5));
            close.SetValue(TextBlock.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.SetValue(WindowChrome.IsHitTestVisibleInChromeProperty, true);
            close.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => OnDialogCustomWindowCloseClick(s, e)));

            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(TitleProperty));
            title.SetValue(TextBlock.PaddingProperty, new Thickness(8, 5, 8, 5));

            var caption = new FrameworkElementFactory(typeof(DockPanel));
            caption.SetValue(DockPanel.DockProperty, Dock.Top);
            caption.SetValue(HeightProperty, 28.0);
            caption.AppendChild(close);
            caption.AppendChild(title);

            var content = new FrameworkElementFactory(typeof(AdornerDecorator));
            content.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(caption);
            panel.AppendChild(content);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(panel);

            Template = new ControlTemplate(typeof(Window)) { VisualTree = border };
        }

        /// <summary>The caption close button; a single click hides the dialog, a double click's second click does nothing.</summary>
        public virtual void OnDialogCustomWindowCloseClick(object source, MouseButtonEventArgs args)
        {
            if (args.ClickCount == 1)
                Hide();
        }
    }
}
