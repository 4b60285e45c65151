/*
 * Dialog offering ways to share the product. Each icon handler queues work on the dispatcher that
 * disables the icon, opens a share link through HyperlinkUtils, and enables the icon again. The
 * mail option builds a mailto link whose body comes from a localized resource. ShowDialog sets the
 * shell window as owner before showing the dialog.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using System;
using System.Windows.Input;
namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for ShareDialogWindow.xaml
    /// </summary>
    public partial class ShareDialogWindow : DialogCustomWindow
    {
        public ShareDialogWindow()
        {
            InitializeComponent();
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// This method hides the base ShowDialog rather than overriding it, so a call made through
        /// a base-class reference skips the Owner assignment. The cast throws unless the resolved
        /// shell view is a Window.
        /// </summary>
        public new bool? ShowDialog()
        {
            Owner = (System.Windows.Window)ServiceLocator.Current.GetInstance<IShellView>();

            return base.ShowDialog();
        }

        private void FacebookImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try {

                // BeginInvoke only queues the lambda, so the surrounding try covers the queuing
                // step alone. An exception thrown inside the lambda surfaces later on the
                // dispatcher and is not caught here.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    FacebookImage.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink("http://www.facebook.com/sharer.php?u=http://www.phonerescue.example");
                    FacebookImage.IsEnabled = true;
                }));

                

            } catch { }
        }

        private void GooglePlusImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            try
            {

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    GooglePlusImage.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink("https://plus.google.com/share?url=http://www.phonerescue.example");
                    GooglePlusImage.IsEnabled = true;
                }));

                
            }
            catch { }
        }

        private void TwitterImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    TwitterImage.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink("https://twitter.com/intent/tweet?text=Check%20out%20the%20SmartPhone%20Recovery%20Pro&url=http://www.phonerescue.example");
                    TwitterImage.IsEnabled = true;
                }));

               
            }
            catch { }
        }

        private void MailImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            try
            {

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    MailImage.IsEnabled = false;
                    // The body text comes from the localized resources and is added to the mailto
                    // link as it is, without encoding.
                    string shareMailBody = (string)FindResource("ShareDialogWindowShareViaEmailMailBody");
                    HyperlinkUtils.ExecuteHyperlink("mailto:?subject=SmartPhone Recovery PRO&body=" + shareMailBody);
                    MailImage.IsEnabled = true;
                }));

            }
            catch { }
        }
    }
}
