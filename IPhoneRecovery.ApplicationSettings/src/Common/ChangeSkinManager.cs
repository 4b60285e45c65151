/*
 * Builds WPF styles in code and merges them into a view's resources, where XAML finds them by key.
 * Each Add method returns early when the element's resources already hold its first key, so
 * repeated calls add no second dictionary. ChangeLogoAndTitle sets the splash image and takes the
 * window title from the settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// The program's one skin, in the colours of the module buttons.
    /// </summary>
    public class ChangeSkinManager : IChangeSkinManager
    {
        private readonly IApplicationSettings applicationSettings;

        public ChangeSkinManager(IApplicationSettings applicationSettings)
        {
            this.applicationSettings = applicationSettings;
        }

        public void AddSkinResource(FrameworkElement root)
        {
            // Only the first of the six keys is checked: if it is present, none of the styles is
            // added.
            if (root.Resources.Contains("LabelImageButtonStyle"))
                return;
            // Unselected labels are white and selected ones blue; unselected images are drawn at
            // 60% opacity and selected ones fully opaque.
            root.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                { "LabelImageButtonStyle", LabelStyle(Brushes.White) },
                { "SelectedLabelImageButtonStyle", LabelStyle((Brush)new BrushConverter().ConvertFrom("#2ba0e1")) },
                { "RecoverFromDeviceButtonStyle", ImageStyle(0.6) },
                { "SelectedRecoverFromDeviceButtonStyle", ImageStyle(1.0) },
                { "RecoverFromITunesButtonStyle", ImageStyle(0.6) },
                { "SelectedRecoverFromITunesButtonStyle", ImageStyle(1.0) }
            });
        }

        public void AddModuleButtonResource(FrameworkElement buttonRoot)
        {
            if (buttonRoot.Resources.Contains("TransparentImageButton"))
                return;
            // A button that draws only its content: no chrome, border or hover highlight.
            var style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            // A ContentPresenter in a control template shows the button's Content by default, so
            // no binding is needed.
            style.Setters.Add(new Setter(Control.TemplateProperty,
                new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) }));
            buttonRoot.Resources.MergedDictionaries.Add(new ResourceDictionary { { "TransparentImageButton", style } });
        }

        public void ChangeLogoAndTitle(Image logo, Window window)
        {
            // Pack URI into the application's own resources; the same image is used for every
            // product.
            logo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/splashscreen.png"));
            // The raw enum name, e.g. FamilyEdition, not a localised name.
            window.Title = applicationSettings.AppProductType.ToString();
        }

        /// <summary>
        /// Both helpers add a hand cursor, so every styled label and image reads as clickable.
        /// </summary>
        private static Style LabelStyle(Brush foreground)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
            style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            return style;
        }

        private static Style ImageStyle(double opacity)
        {
            var style = new Style(typeof(Image));
            style.Setters.Add(new Setter(UIElement.OpacityProperty, opacity));
            style.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            return style;
        }
    }
}
