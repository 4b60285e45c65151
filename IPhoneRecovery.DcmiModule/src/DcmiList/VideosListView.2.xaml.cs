/*
 * Code-behind for the video list view. It stores the injected services, exposes the view model
 * through DataContext, and hands out VideosDataGrid as the list grid. The remaining list-view
 * members give fixed answers: display is always allowed, the license block is never reported as
 * visible, and the export and license-text calls have no effect.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Settings;
using IPhoneRecovery.Models.Dashlane;
using IPhoneRecovery.Models;
 
namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public partial class VideosListView : IVideosListView
    {

        private ILoggerFacade logger;
        private IEventAggregator eventAggregator;
        private IPhoneRecovery.ApplicationSettings.Common.IApplicationCore applicationCore;
        private IPhoneRecovery.ApplicationSettings.Common.IApplicationSettings applicationSettings;
        private IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

        public VideosListView(Microsoft.Practices.Composite.Events.IEventAggregator eventAggregator,
            Microsoft.Practices.Composite.Logging.ILoggerFacade logger,
            IPhoneRecovery.ApplicationSettings.Common.IApplicationCore applicationCore,
            IPhoneRecovery.ApplicationSettings.Common.IApplicationSettings applicationSettings,
            IRegionsService regionsService,
            IDeviceLicenseManagementService deviceLicenseManagementService, IRegionManager regionManager)
        {
            InitializeComponent();

            this.eventAggregator = eventAggregator;
            this.logger = logger;
            this.applicationCore = applicationCore;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

        }

        /// <summary>
        /// As in the photo list, the view model is the DataContext; the getter yields null when the
        /// DataContext is of another type.
        /// </summary>
        public IVideosListViewModel Model
        {
            get { return DataContext as IVideosListViewModel; }
            set { DataContext = value; }
        }
        /// <summary>
        /// Callers reach the video grid through the same member name the photo list uses.
        /// </summary>
        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {

            return VideosDataGrid;
        }

        /// <summary>
        /// Videos have no license gate, unlike the photo list, which prompts in FamilyEvaluation
        /// mode.
        /// </summary>
        public bool IsPhotoDisplayAllowed()
        {
            return true;
        }
        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker) { }
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting) { }
        public void SetLicenseText(bool isDeletedOnly) { }
        /// <summary>
        /// Always false, so callers never treat this list as showing a license block.
        /// </summary>
        public bool IsLicenseTextVisible() { return false; }
        public void SetVisibilityLicenseText(bool isVisible) { }
    }
}
