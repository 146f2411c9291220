using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.BillingClient.Api;
using GalveTor.Tests.CalriraTests;
using GalveTor.Tests.Kit;
using Newtonsoft.Json;

namespace GalveTor.Tests.Jobs.Account
{
    // Helpers for the account jobs: sign up through the program and open the link of the mail the
    // server replacement writes (as the user's browser would), and run a session as a premium user.
    internal static class AccountKit
    {
        // A session on the home page, logged out: the app keeps its pages, its app-start reply and its
        // login state in static fields, so a session started after another in this process opens
        // where the last one left off.
        public static AppSession Start()
        {
            var app = new AppSession();
            for (int i = 0; i < 8 && !app.Screen.StartsWith("=== HomePage"); i++)
                app.Do("back");
            if (app.Screen.Contains("My Account"))
            {
                app.Do("tap My Account");
                app.Do("tap Log out");
                app.Do("tap This device");
                app.Do("tap OK");
                app.Do("back");
            }
            return app;
        }

        // The home page's account button (it reads "Log in" or "My Account").
        public static string OpenProfile(AppSession app) => app.Do(app.Screen.Contains("My Account") ? "tap My Account" : "tap Log in");

        public static string SignUp(AppSession app, string email, string password)
        {
            OpenProfile(app);
            app.Do("tap Sign up");
            app.Do("type EmailEntry " + email);
            app.Do("type PasswordEntry " + password);
            return app.Do("tap Sign up");
        }

        // Opens the newest link of the given kind in the user's mail and returns the server's page text.
        public static string OpenMailLink(AppSession app, string email, string kind, string newPassword = null)
        {
            var mail = File.ReadAllText(Path.Combine(app.Server.StateDir, "mail", email + ".txt"));
            var url = Regex.Matches(mail, @"http://\S*" + kind + @"\S*").Last().Value;
            if (newPassword != null) url = url.Replace("NEW_PASSWORD", Uri.EscapeDataString(newPassword));
            using var http = new HttpClient();
            return http.GetStringAsync(url).GetAwaiter().GetResult();
        }

        // Signs up, verifies the account by its mail link, logs in and answers the marketing prompt.
        public static string LoggedIn(AppSession app, string email, string password)
        {
            SignUp(app, email, password);
            app.Do("tap OK");
            OpenMailLink(app, email, "verifyEmail");
            LogIn(app, email, password);
            app.Do("tap Subscribe to all");
            return CloseMarketingPrompts(app);
        }

        // Pages left from an earlier session in this process answer the login too, each with its own
        // marketing prompt: close what is still open.
        public static string CloseMarketingPrompts(AppSession app)
        {
            var s = app.Do("screen");
            for (int i = 0; i < 60 && s.Contains("=== MarketingPreferencesPopup"); i++)
                s = app.Do("back");
            return s;
        }

        // From the profile page: the log-in form, filled in and sent.
        public static string LogIn(AppSession app, string email, string password)
        {
            app.Do("tap Log in");
            app.Do("type EmailEntry " + email);
            app.Do("type PasswordEntry " + password);
            return app.Do("tap Log in");
        }

        // Logs in on another device straight at the server; returns that device's session cookie.
        public static string OtherDeviceCookie(AppSession app, string email, string password)
        {
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email }, { "password", password } });
            var reply = http.PostAsync(app.Server.BaseUrl + "/rest/login", form).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return (string)Newtonsoft.Json.Linq.JObject.Parse(reply)["AuthCookie"];
        }

        // Whether the server still accepts a session cookie (the account's marketing preferences need one).
        public static bool SessionAccepted(AppSession app, string cookie)
        {
            using var http = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Get, app.Server.BaseUrl + "/rest/marketingPrefs");
            request.Headers.Add("Cookie", "authCookie=" + cookie);
            var reply = http.SendAsync(request).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return (bool)Newtonsoft.Json.Linq.JObject.Parse(reply)["Success"];
        }

        // Runs body as a user who already owns lifetime premium (the notes kit's store); unpaid again after.
        public static void AsPremiumUser(Action body) => Notes.NotesKit.AsPremiumUser(body);
    }
}
