/*
 * Attached property that, once set to true on a Window, makes it close on double-click and drag
 * with the left mouse button. When the window closes, the property clears its DataContext and
 * shuts down its Dispatcher.
 */
using System.Windows;

namespace IPhoneRecovery.Splash.Behaviours
{
    public class SplashBehaviour
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(SplashBehaviour), new PropertyMetadata(OnEnabledChanged));

        public static bool GetEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject d, bool value)
        {
            d.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = d as Window;
            // Handlers are added on each change to true, so toggling false then true adds them a
            // second time; setting false removes nothing.
            if (s != null && e.NewValue is bool && (bool)e.NewValue)
            {
                s.Closed += (sender, e_) => { s.DataContext = null; s.Dispatcher.InvokeShutdown(); };

                s.MouseDoubleClick += (sender, e_) =>
                    {
                        s.Close();
                    };

                s.MouseLeftButtonDown += (sender, e_) =>
                    {
                        s.DragMove();
                    };
            }
        }
    }
}
