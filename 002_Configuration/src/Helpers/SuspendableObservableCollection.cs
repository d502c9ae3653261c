/*
 * An ObservableCollection whose change events can be held back while it is refilled; resuming
 * raises one Reset so bound views read the whole list once.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Helpers
{
    public class SuspendableObservableCollection<T> : ObservableCollection<T>
    {
        private bool notificationsSuspended;

        public void SuspendNotifications()
        {
            notificationsSuspended = true;
        }

        public void ResumeNotifications()
        {
            notificationsSuspended = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!notificationsSuspended)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
