using System;
using System.Linq;
using GalveTor.Tests.Kit;

namespace GalveTor.Tests.Jobs.Vehicle
{
    // Helpers for the vehicle-tab jobs: search a registration, and build a vehicle model the way the
    // server's answer fills it, for the rule tests.
    internal static class VehicleKit
    {
        // The program as a new process finds it (Home/HomeSession), also without the last session's push
        // registration (the push stand-in keeps it in memory) or its cached app-start reply (login).
        public static AppSession Start()
        {
            var shove = typeof(Plugin.CrossShovePlugin.ShovePluginImplementation);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            shove.GetField("registration", flags).SetValue(shove.GetProperty("Instance", flags).GetValue(null), null);
            if (GalveTorApp.homePage != null) new SimpleService().ClearStartupResponseCache();
            return Home.HomeSession.Start();
        }

        public static string Search(AppSession app, string reg)
        {
            app.Do("type VehicleRegText " + reg);
            return app.Do("tap SearchButton");
        }

        public static VelmeVikModel Car(string fuel, string co2, DateTime registered, string year = null, string typeApproval = "M1", string wheelplan = "2 AXLE RIGID BODY")
        {
            var vdm = new VelmeVikModel();
            vdm.VehicleDetails.Registration = "AB12CDE";
            vdm.VehicleDetails.Fuel = fuel;
            vdm.VehicleDetails.CO2Emissions = co2;
            vdm.VehicleDetails.DateOfRegistration = registered;
            vdm.VehicleDetails.Year = year ?? registered.Year.ToString();
            vdm.VehicleDetails.VehicleTypeApproval = typeApproval;
            vdm.VehicleDetails.Wheelplan = wheelplan;
            return vdm;
        }

        // A test, newest first as the server sends them.
        public static MotData Test(string date, bool pass, long miles, int advisories = 0, int failures = 0, bool kms = false) => new MotData
        {
            TestDate = DateTime.Parse(date),
            TestResult = pass,
            Odometer = miles,
            OdometerOriginal = kms ? miles + " km" : null,
            AdvisoryNoticeItems = Items("advisory", advisories),
            ReasonsForFailure = Items("failure", failures),
        };

        static RangeObservableCollection<string> Items(string what, int count)
        {
            var items = new RangeObservableCollection<string>();
            items.AddRange(Enumerable.Range(1, count).Select(i => what + " " + i));
            return items;
        }
    }
}
