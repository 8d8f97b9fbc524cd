/*
 * Observable collection that raises its change event separately for each subscriber and routes
 * each one to the thread that owns it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace ESOTradeDesktop
{
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChanged;
            if (eh == null) return;

            Delegate[] delegates = eh.GetInvocationList();

            foreach (NotifyCollectionChangedEventHandler handler in delegates)
            {
                // Null for handlers whose target is not a DispatcherObject, including static
                // methods, so those handlers run directly.
                var dispatcher = (handler.Target as DispatcherObject)?.Dispatcher;

                if ((dispatcher != null) && (!dispatcher.CheckAccess()))
                {
                    // Queued asynchronously. Subscribers get a Reset instead of the original
                    // arguments, so they must re-read the whole collection, which may have changed
                    // again by then.
                    dispatcher.BeginInvoke(
                        (Action)(() => handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))),
                        DispatcherPriority.DataBind);
                }
                else
                {
                    handler(this, e);
                }
            }
        }
    }
}
