/*
 * Splash window whose DataContext holds its view model; on initialization the skin manager first
 * sets the logo and title, then adds skin resources.
 */
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Splash.ViewModels;

namespace IPhoneRecovery.Splash.Views
{
    /// <summary>
    /// Логика взаимодействия для SplashView.xaml
    /// </summary>
    public partial class SplashView : ISplashView
    {
        private readonly IChangeSkinManager changeSkinManager;
        
        public SplashView(IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
        }

        public SplashView()
        {
        }
        
        private void SplashView_OnInitialized(object sender, System.EventArgs e)
        {
            changeSkinManager.ChangeLogoAndTitle(ApplicationLogo, SplashViewMainWindow);
            changeSkinManager.AddSkinResource(SplashViewMainWindow);
        }

        public ISplashViewModel Model
        {
            get
            {
                return DataContext as ISplashViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Declared with new, so calls through a SplashView reference or through ISplashView
        /// resolve here; it only forwards to the base Close.
        /// </summary>
        public new void Close()
        {
            base.Close();
        }
    }
}
