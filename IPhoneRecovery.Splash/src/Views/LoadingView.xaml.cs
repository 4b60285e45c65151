/*
 * Loading window whose DataContext holds its view model; BackgroundAsyncOperation casts to this
 * class to reach its Dispatcher and to show or hide it. Skin resources are applied when the XAML
 * finishes initializing.
 */
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Splash.ViewModels;

namespace IPhoneRecovery.Splash.Views
{
    /// <summary>
    /// Логика взаимодействия для LoadingView.xaml
    /// </summary>
    public partial class LoadingView : Window, ILoadingView
    {
        private readonly IChangeSkinManager changeSkinManager;

        public LoadingView(
            IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
        }

        public ILoadingViewModel Model
        {
            get
            {
                return DataContext as ILoadingViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Moves the status scroll viewer to its end whenever its scroll state changes, so the
        /// newest status text stays visible as content grows.
        /// </summary>
        private void ScrollViewerStatus_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewerStatus.ScrollToEnd();
        }

        private void LoadingView_OnInitialized(object sender, System.EventArgs e)
        {
            changeSkinManager.AddSkinResource(WindowLoadingView);
        }
    }
}
