/*
 * Contract for processing a device's iOS 4 message database on a background worker, optionally
 * with recovery.
 */
using System.ComponentModel;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.MessagesModule.Services
{
    public interface IMessagesIOS4Processor
    {
        void Process(ref IDeviceInfo device, ref BackgroundWorker sender, string connectionString, bool runRecoveryAlgorithm);
    }
}
