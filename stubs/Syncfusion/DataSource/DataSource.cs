// Stands in for Syncfusion.DataSource.DataSource: the filtered view of a list view's ItemsSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syncfusion.DataSource
{
    /// <summary>
    /// Only filtering is kept here. The real DataSource also sorts and groups its items through
    /// descriptors, and this stub offers neither.
    /// </summary>
    public class DataSource
    {
        IEnumerable _source;
        List<object> _displayItems = new List<object>();

        // Raised after DisplayItems has been rebuilt.
        public event EventHandler DisplayItemsChanged;

        public Predicate<object> Filter { get; set; }

        public IReadOnlyList<object> DisplayItems => _displayItems;

        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (_source is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= SourceCollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += SourceCollectionChanged;
                RefreshFilter();
            }
        }

        public void RefreshFilter()
        {
            var items = new List<object>();
            if (_source != null)
            {
                var filter = Filter;
                foreach (var item in _source)
                {
                    if (filter == null || filter(item))
                        items.Add(item);
                }
            }
            _displayItems = items;
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshFilter();
        }
    }
}
