/*
 * Same processing contract for iOS 7 and 8 message databases, with optional recovery.
 */
using System.ComponentModel;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.MessagesModule.Services
{
    public interface IMessagesIOS78Processor
    {
        void Process(ref IDeviceInfo device, ref BackgroundWorker sender, string connectionString, bool runRecoveryAlgorithm);
    }
}
