// Stands in for Syncfusion namespaces that GalveTor files import but take nothing from
// (Syncfusion.SfDataGrid.XForms, Syncfusion.SfImageEditor.XForms, Syncfusion.SfListView.XForms,
// Syncfusion.XForms.ListView). Each holds one type so that the imports resolve.
namespace Syncfusion.SfDataGrid.XForms
{
    public class SfDataGrid : Xamarin.Forms.ContentView
    {
    }
}

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : Xamarin.Forms.ContentView
    {
    }
}

namespace Syncfusion.SfListView.XForms
{
    public static class SfListViewAssembly
    {
    }
}

namespace Syncfusion.XForms.ListView
{
    public static class XFormsListViewAssembly
    {
    }
}
