// Stand-in for MixModes Synergy (MixModes.Synergy.VisualFramework): the window base the program's main window derives from.
using System.Windows;

namespace MixModes.Synergy.VisualFramework.Windows
{
    public class CustomWindow : Window
    {
    }
}
