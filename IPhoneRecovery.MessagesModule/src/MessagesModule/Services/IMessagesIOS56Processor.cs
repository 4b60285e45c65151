/*
 * Same processing contract for iOS 5 and 6 message databases.
 */
using System.ComponentModel;

namespace IPhoneRecovery.MessagesModule.Services
{
    public interface IMessagesIOS56Processor
    {
        void Process(ref Models.IDeviceInfo device, ref BackgroundWorker sender, string connectionString, bool runRecoveryAlgorithm);
    }
}
