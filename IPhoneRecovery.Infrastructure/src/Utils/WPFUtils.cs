/*
 * Reports whether a window of the running WPF application is visible, found either by window type
 * or by its Name property.
 */
using System.Linq;
using System.Windows;

namespace IPhoneRecovery.Infrastructure.Utils
{
    public class WPFUtils
    {
        public static bool IsWindowOpen<T>() where T : Window
        {
            return Application.Current.Windows.OfType<T>().Any(w => w.IsVisible);
        }

        public static bool IsWindowOpen(string windowName)
        {
            try
            {
                var set = Application.Current.Windows.OfType<Window>();

                // When several windows share the name, only the first one found decides the
                // result.
                if (set.Any(x => x.Name == windowName))
                {
                    return set.First(x => x.Name == windowName).IsVisible;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
