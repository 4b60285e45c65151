/*
 * Declares background work that runs through System.ComponentModel DoWork handlers, with
 * one-handler and two-handler overloads, setters for status text and indeterminate progress, and
 * methods shaped as completion and progress event handlers.
 */
using System.ComponentModel;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IBackgroundAsyncOperation
    {
        void DoWork2(DoWorkEventHandler doWorkOperation);
        void DoWork(DoWorkEventHandler doWorkOperation);
        void DoWork(DoWorkEventHandler doWorkOperation, DoWorkEventHandler doWorkOperation2);
        void SetIsIndeterminate(bool value);
        void SetMainStatus(string statusText);
        void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs);
        void myBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e);
    }
}
