/*
 * Confirmation dialog that shows itself on request, runs the stored action only when Yes is
 * clicked, and hides on either button. ShowConfirmation publishes BackgroundAsyncOperationStarted
 * and each button publishes BackgroundAsyncOperationCompleted, so one answered confirmation yields
 * one start and one completion event. Its DataContext serves as the view model, and skin resources
 * are added once the XAML is initialized.
 */
using System;
using System.Windows.Controls;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Events;

namespace IPhoneRecovery.Splash.Views
{
    /// <summary>
    /// Логика взаимодействия для ConfirmationDialogView.xaml
    /// </summary>
    public partial class ConfirmationDialogView : IConfirmationDialogView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Set by ShowConfirmation and replaced by each later call, so Yes runs whichever action
        /// was stored last.
        /// </summary>
        private Action confirmationYesAction;
        
        public ConfirmationDialogView(
            IEventAggregator eventAggregator,
            IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.eventAggregator = eventAggregator;
        }

        public IConfirmationDialogViewModel Model
        {
            get
            {
                return DataContext as IConfirmationDialogViewModel;
            }
            set
            {
                DataContext = value;
            }
        }


        public void ShowConfirmation(Action action)
        {
            // Published on the caller's thread before the dialog appears; Show is queued to the
            // dialog's Dispatcher, so this method returns before the dialog is visible.
            eventAggregator.GetEvent<BackgroundAsyncOperationStarted>().Publish(new BackgroundAsyncOperationStarted());

            confirmationYesAction = action;
            this.Dispatcher.BeginInvoke(new Action(() => Show()));
        }

        private void Yes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                // Runs before hiding, so the dialog stays up until the action returns; if the
                // action throws, neither Hide nor the completion event happens.
                confirmationYesAction();
                this.Hide();
                eventAggregator.GetEvent<BackgroundAsyncOperationCompleted>().Publish(new BackgroundAsyncOperationCompleted());
            }));
        }

        private void No_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Hide();
                eventAggregator.GetEvent<BackgroundAsyncOperationCompleted>().Publish(new BackgroundAsyncOperationCompleted());
            }));
        }

        private void ConfirmationDialogView_OnInitialized(object sender, System.EventArgs e)
        {
            changeSkinManager.AddSkinResource(ConfirmationDialogWindow);
        }
    }
}
