/*
 * Adds the items one at a time through Add, so the collection raises one change notification per
 * item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace ELRITOR.Helpers
{
    internal static class ObservableCollectionExtensions
    {
        public static void AddRange<T> (this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }  
    }
}
