using System;

namespace GalveTor
{
    /// <summary>
    /// Show page event.
    /// </summary>
    public class ShowPageEvent
    {
        /// <summary>
        /// The page type enum.
        /// </summary>
        public enum PageTypeEnum
        {
            /// <summary>
            /// The no page.
            /// </summary>
            NoPage = 0,

            /// <summary>
            /// The home page.
            /// </summary>
            HomePage = 1, 

            /// <summary>
            /// The search history page.
            /// </summary>
            SearchHistoryPage = 2,

            /// <summary>
            /// The tabbed view page.
            /// </summary>
            TabbedViewPage = 3,

            /// <summary>
            /// The garage page.
            /// </summary>
            GaragePage = 4
        }

        /// <summary>
        /// The tabbed page type enum.
        /// </summary>
        public enum TabbedPageTypeEnum
        {
            /// <summary>
            /// The no page.
            /// </summary>
            NoPage = 0,

            /// <summary>
            /// The garage page.
            /// </summary>
            GaragePage = 1,

            /// <summary>
            /// The vehicle details page.
            /// </summary>
            VehicleDetailsPage = 2, 

            /// <summary>
            /// The services page.
            /// </summary>
            ServicesPage = 3,

            /// <summary>
            /// The mileage data page.
            /// </summary>
            MileageDataPage = 4
        }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>The page.</value>
        public PageTypeEnum Page { get; set; }

        /// <summary>
        /// Gets or sets the tabbed page.
        /// </summary>
        /// <value>The tabbed page.</value>
        public TabbedPageTypeEnum TabbedPage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ShowPageEvent"/> class.
        /// </summary>
        public ShowPageEvent()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ShowPageEvent"/> class.
        /// </summary>
        /// <param name="_page">Page.</param>
        /// <param name="_tabbedPage">Tabbed page.</param>
        public ShowPageEvent(PageTypeEnum _page, TabbedPageTypeEnum _tabbedPage = TabbedPageTypeEnum.NoPage)
        {
            Page = _page;
            TabbedPage = _tabbedPage;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ShowPageEvent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ShowPageEvent"/>.</returns>
        public override string ToString()
        {
            return $"[ShowPageEvent: page={Page}, tabbedPage={TabbedPage}]";
        }
    }
}
