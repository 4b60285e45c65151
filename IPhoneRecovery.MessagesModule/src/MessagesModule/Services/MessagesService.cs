/*
 * Finds the messages SQLite database inside a device backup folder and passes its connection
 * string to one of three version-specific processors, chosen by the device's iOS major version.
 * ConnectionFileFullPath joins the backup location with the single name from SourceFilesName.
 * ConnectionString returns a SQLite data-source string only when that file exists and is
 * non-empty; otherwise it returns null, which is passed on unchanged. GetPhotoDBFileType reads an
 * open connection's schema to tell the two database layouts apart. As a recovery module, the class
 * reports an ordering key and a group, and ClearViewModel empties the shared messages list view
 * model.
 */
using BubbleTest;
using IPhoneRecovery.MessagesModule.MessagesList;
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Models;
using IPhoneRecovery.Infrastructure.Database;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Licence;
using System.Windows.Resources;
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.MessagesModule.Services
{
    public class MessagesService : IMessagesService, IRecoveryModule
    {
        #region Private/Internal Attributes

        /// <summary>
        /// File name of the messages database inside the backup folder. SourceFilesName returns it
        /// as the only entry.
        /// </summary>
        private const string MessagesSqliteDbName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

        private IEventAggregator eventAggregator;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IRegionsService regionsService;
        private IMessagesIOS4Processor messagesIOS4Processor;
        private IMessagesIOS56Processor messagesIOS56Processor;
        private IMessagesIOS78Processor messagesIOS78Processor;        
        #endregion 

        #region Constructor

        public MessagesService(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IRegionsService regionsService, IMessagesIOS56Processor messagesIOS56Processor, IMessagesIOS78Processor messagesIOS78Processor, IMessagesIOS4Processor messagesIOS4Processor)
        {
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;

            this.messagesIOS4Processor = messagesIOS4Processor;
            this.messagesIOS56Processor = messagesIOS56Processor;
            this.messagesIOS78Processor = messagesIOS78Processor;
          
            // The configuration's registry subkey is used as a prefix to choose SMS icon resources
            // from this assembly.
            string labelColor = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            string SMSresource1 = "/IPhoneRecovery.MessagesModule;component/Resources/" + labelColor + "_SMS_small.png";
            var uriSMS1 = new BitmapImage(new Uri(SMSresource1, UriKind.Relative));

            string SMSresource2 = "/IPhoneRecovery.MessagesModule;component/Resources/" + labelColor + "_SMS_white_small.png";
            var uriSMS2 = new BitmapImage(new Uri(SMSresource2, UriKind.Relative));
        }

        #endregion

        #region Implementation of IMessagesService

        /// <summary>
        /// Returns null when the database file is missing or zero bytes long. Callers and
        /// processors therefore receive null rather than a string pointing at an empty file.
        /// </summary>
        public string ConnectionString(ref IDeviceInfo device)
        {
            string connectionString = null;
            FileInfo connectionFile = new FileInfo(ConnectionFileFullPath(ref device));
            if (connectionFile.Exists && connectionFile.Length > 0)
            {
                connectionString = "data source=" + ConnectionFileFullPath(ref device);
            }
            return connectionString;
        }

        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            // Relies on SourceFilesName returning at least one entry; only the first is used.
            return Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);
        }

        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        /// <summary>
        /// Checks for the 'chat' table before the 'message' table, so a database holding both is
        /// reported as IOS78. The one command is reused, and the first reader is disposed before
        /// the second query runs. If neither table exists, the result is UNKNOWN.
        /// </summary>
        public SmsDbFileType GetPhotoDBFileType(SQLiteConnection connection)
        {
            string queryIOS456 = @"SELECT name FROM sqlite_master WHERE type='table' AND name='message'";
            string queryIOS78 = @"SELECT name FROM sqlite_master WHERE type='table' AND name='chat'";

            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = queryIOS78;
                command.Prepare();
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string tabelName = reader.GetStringOrEmpty("name");
                        return SmsDbFileType.IOS78;
                    }
                }

                command.CommandText = queryIOS456;
                command.Prepare();
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string tabelName = reader.GetStringOrEmpty("name");
                        return SmsDbFileType.IOS456;
                    }
                }
            }

            return SmsDbFileType.UNKNOWN;
        }

        /// <summary>
        /// Versions 4 and below go to the iOS 4 processor, 5 and 6 to the 5/6 processor, and any
        /// higher version to the 7/8 processor. For example, version 6 tries the 5/6 processor
        /// first. If that throws any exception, the same arguments go to the 7/8 processor and the
        /// first exception is dropped.
        /// </summary>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            string connectionString = ConnectionString(ref device);

            if (device.IosMajorProductVersion <= 4)
            {
                messagesIOS4Processor.Process(ref device, ref sender, connectionString, runRecoveryAlgorithm);
            }
            else
                if (device.IosMajorProductVersion == 5 || device.IosMajorProductVersion == 6)
                {
                    try
                    {
                        messagesIOS56Processor.Process(ref device, ref sender, connectionString, runRecoveryAlgorithm);
                    }
                    catch (Exception)
                    {
                        messagesIOS78Processor.Process(ref device, ref sender, connectionString, runRecoveryAlgorithm);
                    }
                }
                else
                {
                    messagesIOS78Processor.Process(ref device, ref sender, connectionString, runRecoveryAlgorithm);
                }
        }

        #endregion 

        #region Implementation of IRecoveryModule

        /// <summary>
        /// Fixed ordering key for this module among the recovery modules, returned as text.
        /// </summary>
        public string ModuleOrderIndex()
        {
            return "200";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return IPhoneRecovery.Infrastructure.Services.RecoveryGroup.SMS_MMS;
        }

        public void ClearViewModel()
        {
            // Resolves the view model through the global service locator, so it clears whichever
            // instance the container hands out.
            IMessagesListViewModel viewModel = (IMessagesListViewModel)ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            viewModel.ConversationContacts.Clear();
            // Resets the selection together with the list, so no contact stays selected after its
            // conversations are cleared.
            viewModel.SelectedConversationContact = null;
        }

        #endregion 

        #region Unused Methods

        /// <summary>
        /// Always returns a one-element array, which ConnectionFileFullPath indexes at 0.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device) 
        {
            return new string[] {MessagesSqliteDbName};
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
            return;
        }
        

        public void Display(string customSortTypeString, bool timeline)
        {
            return;
        }

        #endregion
    }
}
