/*
 * Backs the export dialog with the list of export types, the chosen type, a target folder and a
 * visibility flag, each setter raising a change notification named after its property. The
 * constructor links the view to this model before it fills the defaults, so the view already has
 * this instance as its model when those first notifications fire.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using System;
using System.Collections.Generic;

namespace IPhoneRecovery.Core.ViewModels
{
    public class ExportDialogWindowViewModel : BaseNotifyPropertyChanged, IExportDialogWindowViewModel
    {
        private bool isVisible;
        private string location;
        private ExportType selectedExportType;
        private List<ExportType> exportTypes;

        public ExportDialogWindowViewModel(IExportDialogWindow view)
        {
            View = view;
            View.Model = this;
            // Defaults are every type from ExportType.Values, CSV selected, and the user's
            // Personal special folder as the location.
            ExportTypes = ExportType.Values;
            SelectedExportType = ExportType.Csv;
            Location = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public IExportDialogWindow View { get; set; }

        public List<ExportType> ExportTypes
        {
            get
            {
                return exportTypes;
            }
            set
            {
                // The list reference is stored as given, so items added to or removed from that
                // list later raise no notification here.
                exportTypes = value;
                OnPropertyChanged("ExportTypes");
            }
        }

        public ExportType SelectedExportType
        {
            get
            {
                return selectedExportType;
            }
            set
            {
                selectedExportType = value;
                OnPropertyChanged("SelectedExportType");
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }
    }
}
