/*
 * Shows the loading window, runs caller-supplied work on a BackgroundWorker, and hides the window
 * when the work ends. Each DoWork variant shows the view synchronously through its Dispatcher. It
 * then starts a new worker whose progress reports reach loadingViewModel through
 * myBackgroundWorker_ProgressChanged, and whose completion runs
 * BackgroundWorkerOnRunWorkerCompleted. SetMainStatus and SetIsIndeterminate let the running work
 * change what the window shows. BackgroundAsyncOperationStarted and
 * BackgroundAsyncOperationCompleted bracket the work for other listeners, but DoWork2 publishes no
 * start event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Splash.ViewModels;
using IPhoneRecovery.Splash.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;

namespace IPhoneRecovery.Splash
{
    public class BackgroundAsyncOperation : IBackgroundAsyncOperation
    {
        private readonly ILoggerFacade logger;
        private readonly IEventAggregator eventAggregator;
        private readonly ILoadingView loadingView;
        private readonly ILoadingViewModel loadingViewModel;
        /// <summary>
        /// Replaced on every DoWork call; earlier workers keep running and still raise their own
        /// completion handler, which hides the shared window.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        public BackgroundAsyncOperation(
            IEventAggregator eventAggregator
            , ILoadingView loadingView
            , ILoadingViewModel loadingViewModel
            , ILoggerFacade logger
            )
        {
            this.eventAggregator = eventAggregator;
            this.loadingView = loadingView;
            this.loadingViewModel = loadingViewModel;
            this.logger = logger;   
        }

        /// <summary>
        /// Same flow as DoWork(DoWorkEventHandler) but publishes no
        /// BackgroundAsyncOperationStarted, although completion still publishes
        /// BackgroundAsyncOperationCompleted.
        /// </summary>
        public void DoWork2(DoWorkEventHandler doWorkOperation)
        {
            ((LoadingView)loadingView).Dispatcher.Invoke(new Action(() =>
                {
                    ((LoadingView)loadingView).Show();
                }));

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += doWorkOperation;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;

            // Must be true before the work calls ReportProgress, which otherwise throws
            // InvalidOperationException.
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += myBackgroundWorker_ProgressChanged;

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Publishes the start event on the calling thread, shows the window and waits for that
        /// through Dispatcher.Invoke, then starts the worker; the injected loadingView must be a
        /// LoadingView or the casts throw InvalidCastException.
        /// </summary>
        public void DoWork(DoWorkEventHandler doWorkOperation)
        {
            eventAggregator.GetEvent<BackgroundAsyncOperationStarted>().Publish(new BackgroundAsyncOperationStarted());

            ((LoadingView)loadingView).Dispatcher.Invoke(new Action(() =>
                 {
                     ((LoadingView)loadingView).Show();
                 }));

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += doWorkOperation;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;

            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += myBackgroundWorker_ProgressChanged;

            backgroundWorker.RunWorkerAsync();
        }


        /// <summary>
        /// Runs two operations one after the other on one worker thread with the same
        /// DoWorkEventArgs, so a Result set by the first can be read or replaced by the second. If
        /// the first throws, the second never runs and the exception reaches the completion handler
        /// as Error.
        /// </summary>
        public void DoWork(DoWorkEventHandler doWorkOperation, DoWorkEventHandler doWorkOperation2)
        {
            backgroundWorker = new BackgroundWorker();

            ((LoadingView)loadingView).Dispatcher.Invoke(new Action(() =>
            {
                // Published from inside the dispatcher call here, unlike the other DoWork
                // overload, which publishes on the calling thread.
                eventAggregator.GetEvent<BackgroundAsyncOperationStarted>().Publish(new BackgroundAsyncOperationStarted());
                ((LoadingView)loadingView).Show();
            }));

            backgroundWorker.DoWork += (sender, args) =>
                {
                    doWorkOperation(sender, args);
                    doWorkOperation2(sender, args);
                };

            backgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;

            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += myBackgroundWorker_ProgressChanged;

            backgroundWorker.RunWorkerAsync();
        }

        public void SetIsIndeterminate(bool value)
        {
            loadingViewModel.IsIndeterminate = value;
        }

        /// <summary>
        /// Queued with BeginInvoke so the reporting side is not blocked; a null UserState keeps the
        /// previous Status text. For example ReportProgress(40, "Copying") sets Percentage to 40
        /// and Status to "Copying".
        /// </summary>
        public void myBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((LoadingView)loadingView).Dispatcher.BeginInvoke(new Action(() =>
                {
                    loadingViewModel.Percentage = e.ProgressPercentage;
                    if (e.UserState != null)
                    {
                        loadingViewModel.Status = e.UserState.ToString();
                    }
                }));
        }

        /// <summary>
        /// Runs synchronously on the window's thread and clears the detail Status, so the new main
        /// step starts with an empty detail line.
        /// </summary>
        public void SetMainStatus(string statusText)
        {
            ((LoadingView)loadingView).Dispatcher.Invoke(new Action(() =>
            {
                loadingViewModel.MainStatus = statusText;
                loadingViewModel.Status = string.Empty;
            }));
        }

        /// <summary>
        /// Hides the window and publishes the completion event synchronously on its thread, then
        /// logs any exception thrown by the work; the worker's Result is not read here.
        /// </summary>
        public void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ((LoadingView)loadingView).Dispatcher.Invoke(new Action(() =>
                {
                    ((LoadingView)loadingView).Hide();
                    eventAggregator.GetEvent<BackgroundAsyncOperationCompleted>().Publish(new BackgroundAsyncOperationCompleted());
                }));

            if (runWorkerCompletedEventArgs.Error != null)
            {
                logger.Log(runWorkerCompletedEventArgs.Error.ToString(), Category.Exception, Priority.High);
            }

            Debug.WriteLine("BackgroundWorker oper Done");
        }
    }
}
