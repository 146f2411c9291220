// Stands in for Syncfusion.ListView.XForms.Control.Helpers: GetScrollView() on SfListView.
namespace Syncfusion.ListView.XForms.Control.Helpers
{
    public static class ListViewHelpers
    {
        public static ExtendedScrollView GetScrollView(this SfListView listView)
        {
            return listView.ScrollView;
        }
    }
}
