/*
 * Checks three rules below the UI: Utility.IsValidEmail on sample addresses, the Cookie header
 * SimpleService builds from the auth response in local storage, and a garage backup saved to the
 * server replacement and fetched back. The cookie test points the static
 * Constants.BASE_SERVICE_URL at a local HttpListener and puts it back in finally, since every test
 * in the process reads that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GalveTor.Base;
using GalveTor.Models.Entities;
using GalveTor.Services;
using Newtonsoft.Json;
using Ninject;
using Xunit;

namespace GalveTor.Tests.Jobs.Account
{
    // The rules the account jobs rest on: e-mail validation, the auth cookie SimpleService sends, and
    // the garage backup payload through the server and back.
    public class AccountRuleTests
    {
        [Theory]
        [InlineData("anna@example.com", true)]
        [InlineData("anna.b@mail.example.co.uk", true)]
        [InlineData("anna@example", false)]
        [InlineData("anna example@example.com", false)]
        [InlineData("anna@@example.com", false)]
        [InlineData("  ", false)]
        public void IsValidEmail_AcceptsOnlyWellFormedAddresses(string email, bool valid)
        {
            // Whitespace-only input must give false, so a blank entry fails the check instead of
            // passing or throwing.
            Assert.Equal(valid, Utility.IsValidEmail(email));
        }

        [Fact]
        public void SimpleService_SendsTheStoredAuthCookie_AndDropsTheOldOneWhenItChanges()
        {
            using var app = AccountKit.Start();
            // Taken from the app's Ninject kernel; the test relies on SimpleService reading the
            // auth response from this storage.
            var storage = NinjectKernel.Instance.kernel.Get<ILocalStorageService>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system pick a free port; the TcpListener is stopped at once so the
            // HttpListener can take that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var echo = new HttpListener();
            echo.Prefixes.Add("http://127.0.0.1:" + port + "/");
            echo.Start();
            string baseUrl = Constants.BASE_SERVICE_URL;
            try
            {
                Constants.BASE_SERVICE_URL = "http://127.0.0.1:" + port;
                // Stores an auth response with the given cookie, or deletes the key for null. It
                // then sends one GET through SimpleService and answers it with a minimal
                // successful body. It returns the request's Cookie header, or an empty string when
                // none was sent.
                string CookiesSentWith(string authCookie)
                {
                    if (authCookie == null) storage.deleteKey(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE);
                    else storage.storeString(Constants.STORAGE_KEY_FOR_AUTH_RESPONSE, JsonConvert.SerializeObject(new AuthResponse { Success = true, AuthCookie = authCookie }));
                    var pending = echo.GetContextAsync();
                    var call = new SimpleService().PerformGenericHttp<BaseServerResponse>(Constants.BASE_SERVICE_URL + "/rest/echo", null, SimpleService.GET, false, "echo", false);
                    // Bounded waits make a lost request fail the test instead of hanging it.
                    var context = pending.Wait(TimeSpan.FromSeconds(10)) ? pending.Result : throw new TimeoutException("no request");
                    var sent = context.Request.Headers["Cookie"] ?? "";
                    var body = System.Text.Encoding.UTF8.GetBytes("{\"Success\":true}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    // The response is closed before waiting on the call, since the call can only
                    // finish once a reply arrives.
                    Assert.True(call.Wait(TimeSpan.FromSeconds(10)) && call.Result.Success);
                    return sent;
                }

                Assert.Contains("authCookie=u1-first", CookiesSentWith("u1-first"));
                var second = CookiesSentWith("u2-second");
                Assert.Contains("authCookie=u2-second", second);
                // The changed cookie replaces the old one rather than being added to it: only
                // u2-second is sent.
                Assert.DoesNotContain("u1-first", second);
                var none = CookiesSentWith(null);
                // With no stored response no authCookie is sent, but an installId cookie still is.
                Assert.DoesNotContain("authCookie", none);
                Assert.Contains("installId=", none);
            }
            finally
            {
                Constants.BASE_SERVICE_URL = baseUrl;
                echo.Stop();
            }
        }

        [Fact]
        public void GarageBackup_ComesBackFromServerWithPersonalData()
        {
            using var app = AccountKit.Start();
            AccountKit.LoggedIn(app, "anna@example.com", "Abc!12345");
            var vdm = new VelmeVikModel { VehicleDetails = new VehicleDetails { Registration = "PX21ZTO" }, PVD = new PersonalVelmeVikModel { Nickname = "Van", MotDueDate = new DateTime(2027, 5, 2, 0, 0, 0, DateTimeKind.Utc) } };
            vdm.PVD.CustomReminderData.CustomReminderText1 = "Tyres";
            vdm.PVD.Photos = new RangeObservableCollection<Photo> { new Photo("/data/photos/px21.jpg") { RemoteId = "img42" } };
            var garage = new RangeObservableCollection<VelmeVikModel> { vdm };
            var service = new SimpleService();

            Assert.True(service.BackupGarageToServer(garage, false, NinjectKernel.Instance.kernel.Get<ILocalStorageService>()).GetAwaiter().GetResult().Success);
            // Fetched in a separate call, so each field checked below must survive the trip
            // through the server.
            var restored = service.GetGarageFromServer().GetAwaiter().GetResult();

            Assert.True(restored.Success);
            var back = Assert.Single(restored.Vehicles);
            Assert.Equal("PX21ZTO", back.VehicleDetails.Registration);
            Assert.Equal("Van", back.PVD.Nickname);
            // Compared after ToUniversalTime, so the check is on the instant whatever DateTimeKind
            // the restored value carries.
            Assert.Equal(vdm.PVD.MotDueDate, back.PVD.MotDueDate?.ToUniversalTime());
            Assert.Equal("Tyres", back.PVD.CustomReminderData.CustomReminderText1);
            var photo = Assert.Single(back.PVD.Photos);
            Assert.Equal(("/data/photos/px21.jpg", "img42"), (photo.LocalFilePath, photo.RemoteId));
        }
    }
}
