/*
 * Fills the search history with two searches from the home page, then drives the history page:
 * filtering by make, exporting the shown rows to CSV, re-opening a vehicle, and deleting by swipe,
 * by selection and all at once.
 */
using System.IO;
using System.Linq;
using GalveTor.Tests.Kit;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // The search history page after two searches.
    public class SearchHistoryJobTests
    {
        /// <summary>
        /// The toolbar icons are tapped by their glyph text.
        /// </summary>
        const string HistoryIcon = "\uF1DA", FilterIcon = "\uF002", SelectIcon = "\uF00C", ShareIcon = "\uF56E";

        /// <summary>
        /// Returns a session the caller owns and must dispose. Going back after each search returns
        /// to the home page so the next registration can be typed.
        /// </summary>
        static AppSession TwoSearches()
        {
            var app = HomeSession.Start();
            foreach (var reg in new[] { "LM16KTR", "PX21ZTO" })
            {
                app.Do("type VehicleRegText " + reg);
                app.Do("tap SearchButton");
                app.Do("back");
            }
            return app;
        }

        [Fact]
        public void History_FilterThenExport_SharesCsvOfTheShownRows()
        {
            using var app = TwoSearches();
            var screen = app.Do("tap " + HistoryIcon);
            Assert.Contains("LM16 KTR", screen);
            Assert.Contains("PX21 ZTO", screen);
            app.Do("tap " + FilterIcon);
            // The filter matches the make, so "bmw" keeps only the PX21ZTO row.
            screen = app.Do("type SearchHistorySearchBar bmw");                   // make, case-insensitive
            Assert.DoesNotContain("LM16 KTR", screen);
            Assert.Contains("[share] title:Search History Export", app.Do("tap " + ShareIcon));
            // The export writes its file into the cache folder under the session's data path, and
            // Single fails the test unless exactly one such file exists.
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(app.Data, "cache"), "GalveTor-Search-History-*.csv").Single());
            Assert.Equal("Registration, Make, Model, Year, Search Date", csv[0]);
            Assert.StartsWith("PX21ZTO,BMW,320D M SPORT,2021,", csv[1]);
            // A header plus one row shows that the export holds only the rows left by the filter.
            Assert.Equal(2, csv.Length);
            app.Do("swipe PX21");
            Assert.DoesNotContain("LM16 KTR", app.Do("tap Yes"));              // the filter stays on after a delete
        }

        [Fact]
        public void History_ReopenDeleteOneSelectedAndAll()
        {
            using var app = TwoSearches();
            app.Do("type VehicleRegText GN09HBW");
            app.Do("tap SearchButton");
            app.Do("back");
            app.Do("tap " + HistoryIcon);
            // The history row is tapped by its model text and opens the vehicle's tabs again.
            Assert.Contains("tabs: [VehicleDetailsPage]", app.Do("tap FOCUS"));   // re-open
            app.Do("back");
            // The swipe asks for confirmation naming the make and plate; the Yes tap then removes
            // the row.
            Assert.Contains("delete FORD GN09HBW", app.Do("swipe GN09"));
            Assert.DoesNotContain("GN09 HBW", app.Do("tap Yes"));
            app.Do("tap " + SelectIcon);
            app.Do("tap LM16");
            // With one row selected, the delete button names that count.
            app.Do("tap Delete 1 Selected");
            var screen = app.Do("tap OK");
            Assert.DoesNotContain("LM16 KTR", screen);
            Assert.Contains("PX21 ZTO", screen);
            app.Do("tap " + SelectIcon);
            app.Do("tap Delete All Search History");
            Assert.Contains("Search History Empty", app.Do("tap OK"));
        }
    }
}
