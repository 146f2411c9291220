/*
 * A report page that removes itself from the navigation stack when a CloseReportEvent arrives with
 * CloseGarageReport set.
 */
using System;
using Xamarin.Forms;

namespace GalveTor.ViewModels
{
    public partial class GarageReportsPage : BaseContentPage
    {
		public VelmeVikModel Vdm { get; set; }
		public GarageReportsPage()
		{
            // Unsubscribing before subscribing is meant to keep this page from holding two
            // handlers.
            hub.Unsubscribe<CloseReportEvent>(this, HandleCloseReportEvent);
            hub.Subscribe<CloseReportEvent>(this, HandleCloseReportEvent);
            InitializeComponent();

        }

        private void HandleCloseReportEvent(CloseReportEvent closeReportEvent)
        {
            if (closeReportEvent.CloseGarageReport)
            {
                Navigation.RemovePage(this);
            }
        }
    }
}
