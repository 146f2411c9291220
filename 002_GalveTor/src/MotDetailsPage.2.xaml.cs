using GalveTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class MotDetailsPage : BaseContentPage
    {
        
    }
}
