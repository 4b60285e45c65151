/*
 * Keeps the list of iOS backups offered for selection in step with add, remove and clear events
 * from the event aggregator, and tracks which backup is selected. The events arrive on the UI
 * thread and edit the observable collection, and every edit recomputes ShowDevicesControl through
 * the CollectionChanged handler. Selecting an item also writes it to the regions service, so the
 * selection is shared beyond this view model. A backup is listed only after the device manager
 * accepts it, and the first accepted backup becomes the selection when none is set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using System;

namespace IPhoneRecovery.Core.ViewModels
{
    public class ChooseIOSBackupControlViewModel : BaseNotifyPropertyChanged, IChooseIOSBackupControlViewModel
    {
        #region Private members

        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationCore applicationCore;
        private readonly IRegionsService regionsService;

        private readonly IServiceLocator serviceLocator;

        private ObservableCollection<IDeviceInfo> deviceInfoItems;
        private IDeviceInfo currentDeviceInfo;

        private bool showDevicesControl;

        public IShellPresenter shellViewModel;
        private IDeviceManager deviceManager;

        #endregion

        #region Constructor

        public ChooseIOSBackupControlViewModel(IChooseIOSBackupControlView view,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IApplicationSettings applicationSettings,
            IApplicationCore applicationCore,
            IServiceLocator serviceLocator,
            IDeviceManager deviceManager,
            IShellPresenter shellViewModel,
            IRegionsService regionsService)
        {
            View = view;
            // The view receives this instance as its model, so its bindings resolve against the
            // properties below.
            View.Model = this;

            this.shellViewModel = shellViewModel;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.applicationSettings = applicationSettings;
            this.serviceLocator = serviceLocator;
            this.applicationCore = applicationCore;
            this.regionsService = regionsService;

            this.deviceManager = deviceManager;

            // Create a collection for the different iOS backups
            deviceInfoItems = new ObservableCollection<IDeviceInfo>();
            // Wired before any event can add items, so ShowDevicesControl follows every add,
            // remove and clear from the start.
            deviceInfoItems.CollectionChanged += DeviceInfoItems_CollectionChanged;

            // Setup the Backup List control update events
            this.eventAggregator.GetEvent<IOSBackupAddToListUpdateEvent>().
                Subscribe(IOSBackupAddToListUpdate, ThreadOption.UIThread);

            // As with the add subscription, UIThread delivery makes each handler edit the bound
            // ObservableCollection on the dispatcher thread even when the event is published from
            // a worker thread; WPF does not accept changes to a bound collection from other
            // threads.
            this.eventAggregator.GetEvent<IOSBackupRemoveFromListUpdateEvent>().
                Subscribe(IOSBackupRemoveFromListUpdate, ThreadOption.UIThread);

            this.eventAggregator.GetEvent<IOSBackupClearListUpdateEvent>().
                Subscribe(IOSBackupClearListUpdate, ThreadOption.UIThread);
        }

        #endregion

        #region ViewModel related members and events

        /// <summary>
        /// Gets the views.
        /// </summary>
        /// <value>The views.</value>
        public IChooseIOSBackupControlView View { get; set; }

        /// <summary>
        /// List of Backups to display...
        /// </summary>
        public ObservableCollection<IDeviceInfo> DeviceInfoItems
        {
            get
            {
                return deviceInfoItems;
            }

            set
            {
                if (deviceInfoItems != value)
                {
                    deviceInfoItems = value;

                    // A newly assigned collection raises no CollectionChanged of its own, so the
                    // handler is called directly with null arguments to recompute
                    // ShowDevicesControl from the new collection's count; the handler ignores both
                    // arguments.
                    DeviceInfoItems_CollectionChanged(null, null);

                    OnPropertyChanged("DeviceInfoItems");
                    // IsDeviceInfoItemsPopulated is computed from the collection and has no
                    // setter, so its notification is raised here when the collection instance
                    // changes.
                    OnPropertyChanged("IsDeviceInfoItemsPopulated");
                }
            }
        }

        /// <summary>
        /// Current selected iOS Backup info
        /// </summary>
        public IDeviceInfo CurrentDeviceInfo
        {
            get
            {
                return currentDeviceInfo;
            }
            
            set
            {
                if (currentDeviceInfo != value)
                {
                    currentDeviceInfo = value;
                    // Writing the selection into the regions service shares it with code that
                    // reads the current device from there; equal values skip the whole block, so
                    // this runs only on a real change.
                    regionsService.DeviceInfo = value;

                    OnPropertyChanged("CurrentDeviceInfo");
                    // Raised because IsCurrentDeviceInfoPopulated is derived from this value.
                    OnPropertyChanged("IsCurrentDeviceInfoPopulated");
                }
            }
        }

        public bool ShowDevicesControl
        {
            get
            {
                return showDevicesControl;
            }
            set
            {
                if (showDevicesControl != value)
                {
                    showDevicesControl = value;
                    OnPropertyChanged("ShowDevicesControl");
                }
            }
        }

        /// <summary>
        /// Ignores sender and e, so it can be called with nulls; an empty collection hides the
        /// devices control and any item shows it.
        /// </summary>
        private void DeviceInfoItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (deviceInfoItems.Count == 0)
            {
                ShowDevicesControl = false;
            }
            else
            {
                ShowDevicesControl = true;
            }
        }

        /// <summary>
        /// Refreshes the CurrentIOSBackup and Device Info
        /// </summary>
        public void RefreshCurrentDeviceInfo()
        {
            // Raises notifications without changing any value, so bindings re-read the current
            // item after its contents change in place and re-evaluate the assign button
            // visibility.
            OnPropertyChanged("CurrentDeviceInfo");
            OnPropertyChanged("IsAssignButtonVisible");
        }

        /// <summary>
        /// iOS Backup Add To List event update
        /// </summary>
        /// <param name="e"></param>
        private void IOSBackupAddToListUpdate(IOSBackupAddToListUpdateEvent e)
        {
            if (e.DeviceInfo != null)
            {
                // Duplicates are detected by BackupLocation. ToArray takes a snapshot before the
                // query, and SingleOrDefault throws if more than one existing item has the same
                // location; this check keeps this path from adding a second one.
                var foundInfo = deviceInfoItems.ToArray()
                    .SingleOrDefault(info => info.BackupLocation.Equals(e.DeviceInfo.BackupLocation));

                // Backup is new, add it to the list
                if (foundInfo == null)
                {
                    // The device manager must accept the backup before it is listed; when
                    // AddDevice returns false the event is dropped and the view does not change.
                    bool isAdded = deviceManager.AddDevice(e.DeviceInfo);
                    if (isAdded)
                    {
                        deviceInfoItems.Add(e.DeviceInfo);

                        //  set the current iOS phone
                        if (currentDeviceInfo == null && deviceInfoItems.Count > 0)
                        {
                            // Only the first accepted backup is selected automatically; later adds
                            // keep the existing selection.
                            CurrentDeviceInfo = deviceInfoItems.First();
                        }

                        OnPropertyChanged("IsAssignButtonVisible");
                    }
                    
                }
            }
        }

        /// <summary>
        /// iOS Backup Clear List event update
        /// </summary>
        /// <param name="e"></param>
        private void IOSBackupClearListUpdate(IOSBackupClearListUpdateEvent e)
        {
            // Clearing raises a Reset CollectionChanged, which sets ShowDevicesControl to false
            // before the selection is dropped.
            deviceInfoItems.Clear();
            CurrentDeviceInfo = null;
        }

        /// <summary>
        /// iOS Backup Remove From List event update
        /// </summary>
        /// <param name="e"></param>
        private void IOSBackupRemoveFromListUpdate(IOSBackupRemoveFromListUpdateEvent e)
        {
            // Removal matches on DeviceId, while adding matches on BackupLocation; if several
            // items share the id, the last one found is removed.
            IDeviceInfo toRemove = null;
            foreach (var item in deviceInfoItems)
            {
                if (item.DeviceId.Equals(e.DeviceInfo.DeviceId))
                {
                    toRemove = item;
                }
            }

            if (toRemove != null)
            {
                deviceInfoItems.Remove(toRemove);
                if (deviceInfoItems.Count > 0)
                {
                    // The selection moves to the last remaining item whether or not the removed
                    // one was selected: with A, B and C listed and A selected, removing B selects
                    // C.
                    CurrentDeviceInfo = deviceInfoItems.Last();
                }
                else
                {
                    // An empty list leaves nothing to select, so the selection is cleared and the
                    // regions service receives null.
                    CurrentDeviceInfo = null;
                }
            }
        }

        #endregion

        #region Display related members and events

        public bool IsDeviceInfoItemsPopulated
        {
            get
            {
                // True once the collection holds at least one backup; it reads the property, so a
                // replaced collection is the one counted.
                return DeviceInfoItems.Count > 0 ? true : false;
            }
        }

        public bool IsCurrentDeviceInfoPopulated
        {
            get
            {
                return CurrentDeviceInfo != null ? true : false;
            }
        }

        #endregion
    }
}
