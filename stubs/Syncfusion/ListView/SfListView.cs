// Stands in for Syncfusion.ListView.XForms.SfListView: a plain Xamarin.Forms view that lays out one row per
// displayed item (ItemsSource through DataSource's filter) from ItemTemplate, inside a scroll view.
// Tapping a row raises ItemTapped (each row carries a TapGestureRecognizer); SwipeItem / ResetSwipe show and
// hide the RightSwipeTemplate row under an item, raising the swipe events the pages handle.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).DataSource.Source = n as IEnumerable);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshListViewItem());

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshListViewItem());

        readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        readonly ExtendedScrollView _scrollView = new ExtendedScrollView();
        object _swipedItem;
        View _swipeView;

        public SfListView()
        {
            DataSource = new Syncfusion.DataSource.DataSource();
            DataSource.DisplayItemsChanged += (s, e) => RefreshListViewItem();
            DragDropController = new DragDropController(this);
            _scrollView.Content = _rows;
            Content = _scrollView;
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipingEventArgs> Swiping;
        public event EventHandler<ResetSwipeEventArgs> SwipeReset;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        public Syncfusion.DataSource.DataSource DataSource { get; }

        public DragDropController DragDropController { get; }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public DataTemplate DragItemTemplate { get; set; }
        /// <summary>
        /// GroupHeaderTemplate, GroupHeaderSize, IsStickyGroupHeader, DragItemTemplate,
        /// DragStartMode and SelectionMode are stored but never read by this stub. The real control
        /// uses them to show group headers, drag items and selection.
        /// </summary>
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }
        public double GroupHeaderSize { get; set; }
        public bool IsStickyGroupHeader { get; set; }
        public bool AllowSwiping { get; set; }
        public double SwipeOffset { get; set; } = 200;
        public Thickness ItemSpacing { get; set; }
        public DragStartMode DragStartMode { get; set; }
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        internal ExtendedScrollView ScrollView => _scrollView;

        // Rebuilds the rows from the displayed items (the index range is accepted as the callers pass it).
        public void RefreshListViewItem(int startIndex = -1, int endIndex = -1, bool reinitialize = false)
        {
            _swipedItem = null;
            _swipeView = null;
            _rows.Children.Clear();
            // A row is built at once for every displayed item. The real control virtualizes
            // instead, creating and reusing rows only for the items in view.
            foreach (var item in DataSource.DisplayItems.ToList())
            {
                var row = CreateView(ItemTemplate, item);
                if (row == null)
                    continue;
                row.Margin = ItemSpacing;
                if (ItemSize > 0)
                    row.HeightRequest = ItemSize;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
                row.GestureRecognizers.Add(tap);
                _rows.Children.Add(row);
            }
        }

        // Swipes the row of itemData open: Left shows RightSwipeTemplate under the row.
        public void SwipeItem(object itemData, SwipeDirection direction = SwipeDirection.Left)
        {
            if (!AllowSwiping)
                return;
            var index = IndexOf(itemData);
            if (index < 0)
                return;
            ResetSwipe(false);
            var started = new SwipeStartedEventArgs(itemData, index, direction);
            SwipeStarted?.Invoke(this, started);
            if (started.Cancel)
                return;
            Swiping?.Invoke(this, new SwipingEventArgs(itemData, index, direction, SwipeOffset));
            _swipedItem = itemData;
            _swipeView = direction == SwipeDirection.Left ? CreateView(RightSwipeTemplate, itemData) : null;
            if (_swipeView != null)
                _rows.Children.Insert(index + 1, _swipeView);
        }

        /// <summary>
        /// The animate argument is ignored, so the swipe row is removed at once.
        /// </summary>
        public void ResetSwipe(bool animate = true)
        {
            if (_swipedItem == null)
                return;
            var item = _swipedItem;
            if (_swipeView != null)
                _rows.Children.Remove(_swipeView);
            _swipedItem = null;
            _swipeView = null;
            SwipeReset?.Invoke(this, new ResetSwipeEventArgs(item, IndexOf(item)));
        }

        /// <summary>
        /// Jumps to the offset at once and reports Idle, ignoring disableAnimation. The real
        /// control animates the scroll unless disableAnimation is true.
        /// </summary>
        public void ScrollTo(double offset, bool disableAnimation = false)
        {
            ((IScrollViewController)_scrollView).SetScrolledPosition(_scrollView.ScrollX, offset);
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(ScrollState.Idle));
        }

        int IndexOf(object item)
        {
            var items = DataSource.DisplayItems;
            for (var i = 0; i < items.Count; i++)
            {
                if (Equals(items[i], item))
                    return i;
            }
            return -1;
        }

        View CreateView(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
                view.BindingContext = item;
            return view;
        }
    }
}
