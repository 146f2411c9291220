/*
 * Defines a page whose constructor builds its content from XAML and which holds touch, panning,
 * scroll, panel and item-tap state, plus vertical and horizontal reorder speeds and a fixed bottom
 * panel height.
 */
using Syncfusion.ListView.XForms;
using GalveTor.ContentViews;
using GalveTor.Core;
using GalveTor.Enums;
using GalveTor.Models;
using GalveTor.Pages.Vehicle;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class ArchivePage : BaseContentPage
    {
        #region Private Member Variables
        double _touchStart;
        double _touchUp;
        double _touchEnd;
        double _touchMove;
        double swipeArrowPostion;
        bool panning;
        bool dragging = false;
        double topPanelHeight;
        double scrollX;
        double scrollY;
        bool _swipeState;
        bool topPanelOpen;
        bool itemTapped;
        uint reorderSpeedVertical = 250;
        uint reorderSpeedHorizontal = 750;
        const double bottomPanelHeight = 120.0;

        bool dataLoading = false;

        #endregion

        #region Constructors
        public ArchivePage()
        {
            // In Xamarin.Forms this loads the page's XAML markup, so controls named there exist
            // only after it returns.
            InitializeComponent();
        }
        #endregion
    }
}
