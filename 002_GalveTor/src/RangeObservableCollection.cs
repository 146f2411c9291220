/*
 * Observable collection that can add many items with one notification. AddRange blocks the
 * per-item CollectionChanged events, then raises a single Reset, so bound lists redraw once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Text;

namespace GalveTor
{

    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Checked only in OnCollectionChanged. The Count and indexer PropertyChanged events from
        /// each Add still fire.
        /// </summary>
        private bool _suppressNotification = false;

        protected override void OnCollectionChanged( NotifyCollectionChangedEventArgs e )
        {
            if ( !_suppressNotification )
                base.OnCollectionChanged( e );
        }

        public void AddRange( IEnumerable<T> list )
        {
            // A null list throws before suppression starts, and an empty list still raises one
            // Reset.
            if ( list == null )
                throw new ArgumentNullException( "list" );

            _suppressNotification = true;

            foreach ( T item in list )
            {
                Add( item );
            }
            _suppressNotification = false;
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }


        public void FireCollectionChanged()
        {
            // Raises Reset without changing the contents, which makes bindings re-read the whole
            // list.
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }


        public override string ToString()
        {
            StringBuilder bob = new StringBuilder();
            bob.Append( "[RangeObservableCollection" );
            // Items are appended with no separator after the prefix, so items "a" and "b" give
            // "[RangeObservableCollectionab]".
            foreach ( T t in Items )
            {
                bob.Append( t.ToString() );
            }
            bob.Append( "]" );
            return bob.ToString();
        }

    }
}
