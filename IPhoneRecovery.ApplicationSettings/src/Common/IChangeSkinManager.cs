using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    public interface IChangeSkinManager
    {
        /// <summary>Gives a view the label and image styles it reads from its resources.</summary>
        void AddSkinResource(FrameworkElement root);

        /// <summary>Gives a module button view the style of its image button.</summary>
        void AddModuleButtonResource(FrameworkElement buttonRoot);

        void ChangeLogoAndTitle(Image logo, Window window);
    }
}
