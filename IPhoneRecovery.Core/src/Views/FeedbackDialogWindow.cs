/*
 * A WPF dialog that collects a rating from 1 to 10, an email address and comments, and emails them
 * as an HTML message over SMTP. The constructor fills the rating list, disables submit and loads
 * localized texts. Each edit of the email box turns submit on or off through IsValid. Submitting
 * builds the message from resources, application configuration and the inputs, sends it, and hides
 * the dialog only on success. ShowDialog makes the shell view the owner first, and initialization
 * registers the dialog with the skin manager.
 */
namespace IPhoneRecovery.Core.Views
{
    using MixModes.Synergy.VisualFramework.Windows;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;
    using IPhoneRecovery.ApplicationSettings.Common;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.ServiceLocation;
    using System.Net.Mail;
    using System.Net;
    using IPhoneRecovery.Infrastructure.Utils;
    using Infrastructure.Views;

    public partial class FeedbackDialogWindow : DialogCustomWindow, INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;  

        // Constructor
        public FeedbackDialogWindow()
        {
            this.InitializeComponent();

            //Setup the rating combo box
            var ratingsCollection = new ObservableCollection<string>();
            // Fills the list with the strings "1" through "10", so the Last() selection below
            // makes 10 the default rating.
            for (int i = 1; i <= 10; i++)
            {
                ratingsCollection.Add(i.ToString());
            }
            this.RatingComboBox.ItemsSource = ratingsCollection;
            this.RatingComboBox.SelectedItem = ratingsCollection.Last();

            //Disable Submit Button
            this.SubmitButton.IsEnabled = false;

            // The language dictionary is merged into Resources before the FindResource calls
            // below, because FindResource throws when a key can't be found.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            this.FeedbackDialogWindowRateExperiencePart1.Text = 
                (string)this.FindResource(
                "FeedbackDialogWindowRateExperiencePart1");

            this.FeedbackDialogWindowRateExperiencePart2.Text = 
                (string)this.FindResource(
                "FeedbackDialogWindowRateExperiencePart2");

            this.EmailTextBoxWatermark.Text =
                (string)this.FindResource(
                "FeedbackDialogWindowEmailAddress");

            this.CommentsTextBoxWatermark.Text =
                (string)this.FindResource(
                "FeedbackDialogWindowComments");
        }

        // Event Methods
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            var emailAddress = this.EmailTextBox.Text;

            var from = new MailAddress("feedback@sender.example");

            var to = new MailAddress("support@vendor.example");

            var message = new MailMessage(from, to);

            // The parameterless client is configured property by property below: port 587 with SSL
            // enabled, delivered over the network.
            var client = new SmtpClient();

            client.EnableSsl = true;

            client.Port = 587;

            client.DeliveryMethod = SmtpDeliveryMethod.Network;

            // Turning default credentials off makes the client use the explicit NetworkCredential
            // assigned below.
            client.UseDefaultCredentials = false;

            client.Host = "smtp.live.com";

            client.Credentials = new NetworkCredential("<smtp-user>", "<smtp-password>");

            // Get application configuration loader
            var applicationConfigurationLoader =
                ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
            // Get application settings
            var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

            // Get application log file
            var logFile = applicationConfigurationLoader.getApplicationConfiguration().LogsFile;

            // The body is treated as HTML so the br tags become line breaks; the rating, address
            // and comments are inserted into the markup as typed.
            message.IsBodyHtml = true;

            // The subject is the localized subject text, a space, and the configuration's
            // StrRegistrySubKey value.
            message.Subject = (string)this.FindResource("FeedbackDialogWindowSubject") + " " + 
                applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            // SelectedValue is the chosen rating string, for example "10" when the default is left
            // unchanged.
            string messageBody =
                "<html><body>" +
                this.FindResource("FeedbackDialogWindowRating") + ": " +
                this.RatingComboBox.SelectedValue + "<br/>" +
                "</br/>" +
                this.FindResource("FeedbackDialogWindowFrom") + ": " +
                this.EmailTextBox.Text +
                "<br/>" +
                "</br/>" +
                this.CommentsTextBox.Text +
                "</br/>" +
                "</body></html>";

            message.Body = messageBody;

            // Send blocks until the server answers; a failure is logged and shown, and the dialog
            // stays open so the user can try again.
            try
            {
                client.Send(message);
            }
            catch (Exception exc)
            {
                ServiceLocator.Current.GetInstance<ILoggerFacade>().Log(exc.ToString(), Category.Exception, Priority.High);
                MessageBox.Show(exc.Message, (string)this.FindResource("CommonError"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Hiding instead of closing ends the modal ShowDialog call while keeping this window
            // instance.
            this.Hide();
            return;
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string emailaddress = ((TextBox)sender).Text;

            // Submit stays enabled only while the current text passes IsValid, so every keystroke
            // re-checks the whole address.
            if (this.IsValid(emailaddress))
            {
                this.SubmitButton.IsEnabled = true;
            }
            else
            {
                this.SubmitButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Declared with new rather than override, so this version runs only when called through a
        /// FeedbackDialogWindow reference.
        /// </summary>
        public new bool? ShowDialog()
        {
            // The cast throws InvalidCastException if the registered shell view isn't a Window.
            Window window = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            this.Owner = window;
            return base.ShowDialog();
        }

        private bool IsValid(string emailaddress)
        {
            try
            {
                // Any FormatException from EmailUtils counts as an invalid address, so it returns
                // false and never reaches the TextChanged handler.
                return EmailUtils.IsEmailAddress(emailaddress);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private void FeedbackDialogView_OnInitialized(object sender, EventArgs e)
        {
            // registra recurso
            var change = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            // Passes the FeedbackCustomDialogWindow element to the skin manager so it is included
            // when skin resources are applied.
            change.AddSkinResource(this.FeedbackCustomDialogWindow);
        }
    }


}
