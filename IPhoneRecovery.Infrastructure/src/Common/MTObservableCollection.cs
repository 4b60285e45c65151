/*
 * An ObservableCollection that raises CollectionChanged separately for each subscriber. A handler
 * whose target is a DispatcherObject owned by another thread gets a Reset notification queued on
 * that dispatcher at DataBind priority. Every other handler gets the original event arguments at
 * once on the calling thread. Notification runs under a per-instance lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace IPhoneRecovery.Infrastructure.Common
{
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        private object lockThis = new object();

        /// <summary>
        /// Overrides the base event so OnCollectionChanged can walk its invocation list.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (lockThis)
            {
                NotifyCollectionChangedEventHandler _handler = CollectionChanged;

                if (_handler != null)
                {
                    foreach (NotifyCollectionChangedEventHandler nh in _handler.GetInvocationList())
                    {
                        var dispatcherObject = nh.Target as DispatcherObject;
                        if (dispatcherObject != null)
                        {
                            var dispatcher = dispatcherObject.Dispatcher;
                            if (dispatcher != null && !dispatcher.CheckAccess())
                            {
                                // Sends Reset rather than e, so the handler re-reads the whole
                                // collection when the queued call finally runs.
                                Action context = () => { nh(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); };
                                dispatcher.BeginInvoke(DispatcherPriority.DataBind, context);
                                continue;
                            }
                        }
                        nh(this, e);
                    }
                }
            }
        }
    }
}
