// Stands in for the enums, event arguments and helper classes of Syncfusion.ListView.XForms that the
// garage and archive pages use with SfListView.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum DragStartMode
    {
        None,
        OnHold,
        OnDragIndicator
    }

    public enum SwipeDirection
    {
        Left,
        Right
    }

    public enum ScrollState
    {
        Idle,
        Dragging,
        Fling,
        Programmatic
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(object itemData, int itemIndex, SwipeDirection swipeDirection)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
            SwipeDirection = swipeDirection;
        }

        public object ItemData { get; }
        public int ItemIndex { get; }
        public SwipeDirection SwipeDirection { get; }
        public bool Cancel { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        public SwipingEventArgs(object itemData, int itemIndex, SwipeDirection swipeDirection, double swipeOffset)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
            SwipeDirection = swipeDirection;
            SwipeOffset = swipeOffset;
        }

        public object ItemData { get; }
        public int ItemIndex { get; }
        public SwipeDirection SwipeDirection { get; }
        public double SwipeOffset { get; }
        /// <summary>
        /// Handled is never read by this stub's SwipeItem. In the real control, a handler that sets
        /// it stops the swipe.
        /// </summary>
        public bool Handled { get; set; }
    }

    public class ResetSwipeEventArgs : EventArgs
    {
        public ResetSwipeEventArgs(object itemData, int itemIndex)
        {
            ItemData = itemData;
            ItemIndex = itemIndex;
        }

        public object ItemData { get; }
        public int ItemIndex { get; }
    }

    public class ScrollStateChangedEventArgs : EventArgs
    {
        public ScrollStateChangedEventArgs(ScrollState scrollState)
        {
            ScrollState = scrollState;
        }

        public ScrollState ScrollState { get; }
    }

    // The scroll view that holds the list's rows (returned by GetScrollView()).
    public class ExtendedScrollView : ScrollView
    {
    }

    // Moves a dragged item; with UpdateSource the ItemsSource list itself is reordered.
    public class DragDropController
    {
        readonly SfListView _listView;

        internal DragDropController(SfListView listView)
        {
            _listView = listView;
        }

        public bool UpdateSource { get; set; }

        public void MoveItem(int oldIndex, int newIndex)
        {
            var items = _listView.DataSource.DisplayItems;
            if (oldIndex < 0 || oldIndex >= items.Count || newIndex < 0 || newIndex >= items.Count || oldIndex == newIndex)
                return;
            var item = items[oldIndex];
            var target = items[newIndex];
            if (UpdateSource && _listView.ItemsSource is IList source)
            {
                var from = source.IndexOf(item);
                var to = source.IndexOf(target);
                if (from < 0 || to < 0)
                    return;
                if (source.GetType().GetMethod("Move", new[] { typeof(int), typeof(int) }) is System.Reflection.MethodInfo move)
                    move.Invoke(source, new object[] { from, to });
                else
                {
                    source.RemoveAt(from);
                    source.Insert(to, item);
                }
            }
            _listView.RefreshListViewItem();
        }
    }
}
