// Stand-in backend replacement: the routes the app calls through SimpleService.PerformGenericHttp.
// Every reply is the flat BaseServerResponse envelope {"Success":..,"ServiceMessage":..,payload..};
// a success carries no ServiceMessage, since the app reads any message as a failure or a notice.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GalveTor.Server
{
    public class Api
    {
        // The app compares these texts (Constants.SERVER_RESPONSE_MSG_PURCHASE_SIGNATURE_FAILED, HomePage, LoginAndRegisterPopup...).
        const string SignatureFailed = "Purchase signature verification failed";
        const string NotFound = "Vehicle not found";
        const string WrongLogin = "Your email address or password is incorrect";
        const string Unverified = "You can not login until you have verified your email address";
        const string NeedAccount = "Please create an account or log in to use this feature";

        readonly Store store;
        readonly VehicleData data;
        readonly string settingsFile;

        public Api(Store store, VehicleData data, string settingsFile) { this.store = store; this.data = data; this.settingsFile = settingsFile; }

        JsonObject Settings => JsonNode.Parse(File.ReadAllText(settingsFile)).AsObject();
        int SettingInt(string key, int fallback) => Settings[key] is JsonValue v && v.TryGetValue<int>(out int i) ? i : fallback;

        static IResult Reply(JsonObject o) => Results.Content(o.ToJsonString(), "application/json", Encoding.UTF8);
        static IResult Ok(JsonObject payload = null) { payload ??= new JsonObject(); payload["Success"] = true; return Reply(payload); }
        static IResult Fail(string message, JsonObject payload = null) { payload ??= new JsonObject(); payload["Success"] = false; payload["ServiceMessage"] = message; return Reply(payload); }

        static string Q(HttpContext c, string name) => c.Request.Query[name].FirstOrDefault();
        static async Task<IFormCollection> Form(HttpContext c) => c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
        static async Task<string> Body(HttpContext c) { using var r = new StreamReader(c.Request.Body, Encoding.UTF8); return await r.ReadToEndAsync(); }
        static bool? Bool(string s) => bool.TryParse(s, out bool b) ? b : null;

        (Session, User) Current(HttpContext c) => store.SessionOf(c.Request.Cookies["authCookie"]);
        User Account(HttpContext c) { var (_, u) = Current(c); return u != null && !u.Pseudo && u.EmailVerified ? u : null; }

        static JsonObject AuthJson(User u, Session s) => new()
        {
            ["Success"] = true, ["Email"] = u?.Email, ["ServerTime"] = DateTime.UtcNow.ToString("O"), ["EmailVerified"] = u?.EmailVerified ?? false,
            ["AuthCookie"] = s?.Cookie, ["AuthExpiry"] = s?.Expiry.ToString("O"), ["Pseudo"] = u?.Pseudo ?? false,
        };

        static JsonObject MarketingJson(User u) => new(u.Marketing.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)(kv.Value is bool b ? JsonValue.Create(b) : null))));

        static int CompareVersions(string a, string b) =>
            Version.TryParse(a, out var va) && Version.TryParse(b, out var vb) ? va.CompareTo(vb) : 0;

        public void Map(WebApplication app)
        {
            // App start: settings, the session's auth (a pseudo account for a new install), version checks.
            app.MapPost("/rest/appStart", async (HttpContext c) =>
            {
                var f = await Form(c);
                var settings = Settings;
                lock (store.Gate)
                {
                    var (s, u) = Current(c);
                    if (u == null)
                    {
                        string installId = c.Request.Cookies["installId"];
                        u = string.IsNullOrEmpty(installId) ? null : store.Db.Users.Values.FirstOrDefault(x => x.Pseudo && x.InstallId == installId);
                        if (u == null)
                        {
                            u = new User { Id = Store.NewId(), Pseudo = true, InstallId = installId, Created = DateTime.UtcNow };
                            store.Db.Users[u.Id] = u;
                        }
                        s = store.NewSession(u, SettingInt("SessionDays", 30));
                    }
                    u.LastVersion = f["version"];
                    if (!string.IsNullOrEmpty(f["pushToken"])) u.PushToken = f["pushToken"];
                    store.Save();

                    var reply = new JsonObject();
                    foreach (var key in new[] { "StartupMessage", "VehicleUpdateThresholdSeconds", "DisabledGarageRefresh", "DisabledGarageRefreshMessage", "StolenShowInApp", "StolenDisabled",
                        "StolenDisabledMessage", "SalvageShowInApp", "SalvageDisabled", "SalvageDisabledMessage", "DetailedVehicleSpecShowInApp", "DetailedVehicleSpecDisabled",
                        "DetailedVehicleSpecDisabledMessage", "VrmRegex", "ConfusedShowInApp", "ConfusedSaShowInApp", "PromoEnabled", "PromoCampaign", "PromoMessage", "PromoUrl",
                        "ConfusedShoveQuotesEnabled", "appUrls", "BmwShowInApp", "GarageStatsLevel", "AutoStartConfig", "NetworkThresholds", "GarageAutoBackupEnabled" })
                        reply[key] = settings[key]?.DeepClone();
                    foreach (var (key, price) in new[] { ("PricingPremium", "Premium"), ("PricingBasicVehicleCheck", "Basic"), ("PricingAdvancedVehicleCheck", "Advanced"),
                        ("PricingSalvageVehicleCheck", "Salvage"), ("PricingDetailedVehicleSpec", "DetailedVehicleSpec") })
                        reply[key] = settings["Pricing"]?[price]?.DeepClone();

                    string version = ((string)f["version"] ?? "").Split('-')[0];
                    string newest = (string)settings["NewestVersion"], minimum = (string)settings["MinimumSupportedVersion"];
                    if (CompareVersions(version, minimum) < 0)
                    {
                        reply["PreventStart"] = true;
                        reply["PreventStartMessage"] = "This version of GalveTor is no longer supported. Please update to version " + newest + ".";
                    }
                    else if (reply["StartupMessage"] == null && CompareVersions(version, newest) < 0)
                        reply["StartupMessage"] = "A new version of GalveTor (" + newest + ") is available. Update from the store to get the latest features.";

                    // Premium tokens are sent when the purchase manager holds them; the settings may revoke them.
                    string revoke = (string)settings["RevokePremiumIapReason"];
                    if (!string.IsNullOrEmpty(revoke) && new[] { "calriraJwt", "calriraPremSubJwt", "calriraPremLifetimeJwt" }.Any(k => !string.IsNullOrEmpty(f[k])))
                        reply["RevokePremiumIapReason"] = revoke;

                    reply["Auth"] = AuthJson(u, s);
                    reply["MarketingPreferences"] = MarketingJson(u);
                    return Ok(reply);
                }
            });

            // Free vehicle lookup.
            app.MapGet("/rest/velmeVik", (HttpContext c) =>
            {
                string reg = VehicleData.Normalise(Q(c, "reg"));
                lock (store.Gate)
                {
                    var (_, u) = Current(c);
                    store.Db.Searches[reg] = store.Db.Searches.GetValueOrDefault(reg) + 1;
                    if (u != null)
                    {
                        u.Searches[reg] = u.Searches.GetValueOrDefault(reg) + 1;
                        string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
                        if (u.SearchDay != today) { u.SearchDay = today; u.SearchesToday = 0; }
                        u.SearchesToday++;
                    }
                    store.Save();
                    int limit = SettingInt("FreeSearchesPerDayWithoutAccount", 0);
                    if (limit > 0 && (u == null || u.Pseudo) && (u?.SearchesToday ?? int.MaxValue) > limit)
                        return Fail("Free search limit reached, please create an account to continue", new JsonObject { ["VehicleDetails"] = new JsonObject { ["Registration"] = reg } });
                }
                var v = data.Find(reg);
                return v == null ? Fail(NotFound, new JsonObject { ["VehicleDetails"] = new JsonObject { ["Registration"] = reg } }) : Reply(v.VelmeVikJson());
            });

            // Police stolen check, by registration or VIN.
            app.MapGet("/rest/velmeVik/stolen", (HttpContext c) =>
            {
                if (Settings["StolenDisabled"]?.GetValue<bool>() == true) return Fail((string)Settings["StolenDisabledMessage"] ?? "Stolen checks are disabled");
                string vin = Q(c, "vin");
                var v = data.FindByVin(vin) ?? data.Find(Q(c, "reg"));
                return v == null ? Fail(NotFound) : Ok(new JsonObject { ["Police"] = v.PoliceJson(v.FindVinMatch(vin)) });
            });

            // Is a paid check or detailed spec available for this vehicle.
            app.MapGet("/rest/isVehicleCheckAvailable", (HttpContext c) =>
            {
                var v = data.Find(Q(c, "reg"));
                if (v == null) return Fail(NotFound);
                var dvs = v.DvsAvailabilityJson(SettingInt("DetailedSpecFieldThreshold", 12));
                bool available = Q(c, "level")?.StartsWith("DETAILEDVEHICLESPEC") == true ? dvs["IsAvailable"].GetValue<bool>() : !string.IsNullOrEmpty(v.Vin);
                return Ok(new JsonObject { ["IsAvailable"] = available, ["DvsAvailability"] = dvs });
            });

            // Is the salvage check enabled.
            app.MapGet("/rest/isSalvageCheckEnabled", () =>
                Settings["SalvageDisabled"]?.GetValue<bool>() == true ? Fail((string)Settings["SalvageDisabledMessage"] ?? "Salvage checks are disabled") : Ok());

            // Paid check delivery: needs a purchase token this server can verify; the billing stand-in issues none.
            app.MapPost("/rest/vehicleCheck", async (HttpContext c) =>
            {
                string token = (await Body(c)).Trim();
                if (data.Find(Q(c, "reg")) == null) return Fail(NotFound);
                return Fail(token.Length == 0 ? "Purchase token missing" : SignatureFailed);
            });

            // Earlier checks for a registration: by Google order code, Apple order id, e-mail, or the logged-in account's e-mail.
            app.MapGet("/rest/vehicleCheck/user", (HttpContext c) =>
            {
                string vrm = VehicleData.Normalise(Q(c, "vrm")), gpa = Q(c, "gpaCode"), apple = Q(c, "appleOrderId"), email = Q(c, "email");
                User account;
                lock (store.Gate) account = Account(c);
                if (gpa == null && apple == null && email == null)
                {
                    if (account == null) return Fail("Please log in to find your earlier purchases");
                    email = account.Email;
                }
                var matches = data.Orders.Where(o => VehicleData.Normalise(o.Registration) == vrm &&
                    (gpa != null ? string.Equals(o.OrderCode, gpa.Trim(), StringComparison.OrdinalIgnoreCase)
                     : apple != null ? string.Equals(o.AppleOrderId, apple.Trim(), StringComparison.OrdinalIgnoreCase)
                     : string.Equals(o.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
                var list = new JsonArray(matches.Select((o, i) => (JsonNode)new JsonObject
                {
                    ["Reg"] = vrm, ["Index"] = i, ["ServerDate"] = o.Date.ToString("O"), ["ServerDateFormatted"] = o.Date.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture),
                    ["UserEmail"] = o.Email, ["OrderCode"] = o.OrderCode, ["IsBasic"] = o.Level == "BASIC", ["IsAdvanced"] = o.Level == "ADVANCED", ["IsSalvage"] = o.Level == "SALVAGE",
                    ["IsDetailedVehicleSpec"] = o.Level == "DETAILEDVEHICLESPEC", ["RestoreCode"] = o.RestoreCode, ["AppPlatform"] = o.Platform, ["ProviderLatencyMs"] = 0,
                    ["Translated"] = new JsonObject { ["Success"] = true, ["VehicleCheck"] = data.Find(o.Registration).CheckJson(o.Level, o.Date, o.OrderCode) },
                }).ToArray());
                return Ok(new JsonObject { ["Email"] = email, ["Data"] = list });
            });

            // Restore by the restore code of an earlier order.
            app.MapPost("/rest/vehicleCheck/restore", (HttpContext c) =>
            {
                string vrm = VehicleData.Normalise(Q(c, "reg")), code = VehicleData.Normalise(Q(c, "restoreCode"));
                var o = data.Orders.FirstOrDefault(x => VehicleData.Normalise(x.Registration) == vrm && VehicleData.Normalise(x.RestoreCode) == code);
                return o == null ? Fail("Invalid restore code") : Ok(new JsonObject { ["VehicleCheck"] = data.Find(o.Registration).CheckJson(o.Level, o.Date, o.OrderCode) });
            });

            // VIN verification with a limited number of attempts per account (or install) and registration.
            app.MapMethods("/rest/vehicleCheck/vin", new[] { "GET", "POST" }, (HttpContext c) =>
            {
                var v = data.Find(Q(c, "reg"));
                if (v == null) return Fail(NotFound);
                lock (store.Gate)
                {
                    var (_, u) = Current(c);
                    if (u == null) return Fail(NeedAccount);
                    int max = SettingInt("VinAttempts", 3), used = u.VinAttempts.GetValueOrDefault(v.Vrm);
                    string vin = Q(c, "vin");
                    if (HttpMethods.IsPost(c.Request.Method))
                    {
                        if (used >= max) return Fail("No VIN verification attempts remaining");
                        u.VinAttempts[v.Vrm] = ++used;
                        if (v.FindVinMatch(vin) && !u.VerifiedVins.Contains(v.Vrm)) u.VerifiedVins.Add(v.Vrm);
                        store.Save();
                    }
                    return Ok(new JsonObject { ["HasFullVin"] = !string.IsNullOrEmpty(v.Vin), ["RemainingAttempts"] = max - used, ["VinVerified"] = u.VerifiedVins.Contains(v.Vrm) });
                }
            });

            // Log in.
            app.MapPost("/rest/login", async (HttpContext c) =>
            {
                var f = await Form(c);
                lock (store.Gate)
                {
                    var u = store.FindByEmail(f["email"]);
                    if (u == null || u.PasswordHash != Store.Hash(f["password"], u.Salt)) return Fail(WrongLogin);
                    if (!u.EmailVerified) return Fail(Unverified);
                    var (old, oldUser) = Current(c);
                    if (old != null && oldUser.Pseudo) store.Db.Sessions.Remove(old);
                    var s = store.NewSession(u, SettingInt("SessionDays", 30));
                    store.Save();
                    return Reply(AuthJson(u, s));
                }
            });

            // Register: the account is verified by the link in the mail the stand-in writes to state/mail/.
            app.MapPost("/rest/register", async (HttpContext c) =>
            {
                var f = await Form(c);
                string email = ((string)f["email"])?.Trim(), password = f["password"];
                if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Fail("Please enter a valid email address");
                if (string.IsNullOrEmpty(password)) return Fail("Please enter a password");
                lock (store.Gate)
                {
                    var u = store.FindByEmail(email);
                    if (u != null && u.PasswordHash != Store.Hash(password, u.Salt)) return Fail("An account already exists for this email address");
                    if (u == null)
                    {
                        u = new User { Id = Store.NewId(), Email = email, Salt = Store.NewId(), Created = DateTime.UtcNow, VerifyToken = Store.NewId(16) };
                        u.PasswordHash = Store.Hash(password, u.Salt);
                        store.Db.Users[u.Id] = u;
                    }
                    if (!u.EmailVerified)
                        store.Mail(email, "Verify your GalveTor account", $"Open this link to verify your account: {c.Request.Scheme}://{c.Request.Host}/rest/verifyEmail?email={Uri.EscapeDataString(email)}&token={u.VerifyToken}");
                    var s = store.NewSession(u, SettingInt("SessionDays", 30));
                    store.Save();
                    return Reply(AuthJson(u, s));
                }
            });

            // The links of the stand-in's mails (a browser would open them).
            app.MapGet("/rest/verifyEmail", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var u = store.FindByEmail(Q(c, "email"));
                    if (u == null || u.VerifyToken == null || u.VerifyToken != Q(c, "token")) return Results.Text("This verification link is not valid.", statusCode: 400);
                    u.EmailVerified = true;
                    u.VerifyToken = null;
                    store.Save();
                    return Results.Text("Your GalveTor account is verified. You can now log in.");
                }
            });
            app.MapMethods("/rest/resetPassword", new[] { "GET", "POST" }, (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var u = store.FindByEmail(Q(c, "email"));
                    string password = Q(c, "password");
                    if (u == null || u.ResetToken == null || u.ResetToken != Q(c, "token") || string.IsNullOrEmpty(password)) return Results.Text("This password reset link is not valid.", statusCode: 400);
                    u.PasswordHash = Store.Hash(password, u.Salt);
                    u.ResetToken = null;
                    u.EmailVerified = true;
                    store.Db.Sessions.RemoveAll(x => x.UserId == u.Id);
                    store.Save();
                    return Results.Text("Your GalveTor password has been changed.");
                }
            });

            // Log out: ends this session (logging out twice is no error).
            app.MapPost("/rest/logout", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var (s, _) = Current(c);
                    if (s != null) { store.Db.Sessions.Remove(s); store.Save(); }
                    return Reply(AuthJson(null, null));
                }
            });

            // Log out the account's other sessions.
            app.MapPost("/rest/logoutOtherDevices", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var (s, u) = Current(c);
                    if (u == null || u.Pseudo) return Fail(NeedAccount);
                    int n = store.Db.Sessions.RemoveAll(x => x.UserId == u.Id && x.Cookie != s.Cookie);
                    store.Save();
                    return Ok();
                }
            });

            // Forgotten password: a reset link goes to the stand-in's mail folder.
            app.MapPost("/rest/requestPasswordReset", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    string email = Q(c, "email");
                    var u = store.FindByEmail(email);
                    if (u == null) return Fail("No account was found for the email address " + email);
                    u.ResetToken = Store.NewId(16);
                    store.Mail(u.Email, "Reset your GalveTor password", $"Open this link to set a new password: {c.Request.Scheme}://{c.Request.Host}/rest/resetPassword?email={Uri.EscapeDataString(u.Email)}&token={u.ResetToken}&password=NEW_PASSWORD");
                    store.Save();
                    return Ok();
                }
            });

            // Delete the account and everything kept for it, with the counts.
            app.MapDelete("/rest/deleteUser", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var (_, u) = Current(c);
                    if (u == null || u.Pseudo) return Fail(NeedAccount);
                    var images = store.Db.Images.Where(i => i.Owner == u.Id).ToList();
                    foreach (var i in images) File.Delete(Path.Combine(store.Dir, "images", i.Id));
                    store.Db.Images.RemoveAll(i => i.Owner == u.Id);
                    string userDir = Path.Combine(store.Dir, "users", u.Id);
                    int backups = Directory.Exists(Path.Combine(userDir, "backups")) ? Directory.GetFiles(Path.Combine(userDir, "backups")).Length : 0;
                    if (Directory.Exists(userDir)) Directory.Delete(userDir, true);
                    int sessions = store.Db.Sessions.RemoveAll(x => x.UserId == u.Id);
                    int checksByEmail = data.Orders.Count(o => string.Equals(o.Email, u.Email, StringComparison.OrdinalIgnoreCase));
                    store.Db.Users.Remove(u.Id);
                    store.Save();
                    return Ok(new JsonObject { ["DeletedUser"] = true, ["Images"] = images.Count, ["Backups"] = backups, ["VehicleChecksEmail"] = checksByEmail, ["VehicleChecksId"] = 0, ["Sessions"] = sessions });
                }
            });

            // Marketing preferences of the account.
            app.MapGet("/rest/marketingPrefs", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var u = Account(c);
                    return u == null ? Fail(NeedAccount) : Ok(new JsonObject { ["MarketingPreferences"] = MarketingJson(u) });
                }
            });
            app.MapPost("/rest/marketingPrefs", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var u = Account(c);
                    if (u == null) return Fail(NeedAccount);
                    foreach (var key in new[] { "email-reminders", "vs", "part", "pass", "loc", "diag" })
                        u.Marketing[key] = Bool(Q(c, key));
                    store.Save();
                    return Ok();
                }
            });

            // Premium receipt: the billing stand-in issues no token this server can verify.
            app.MapPost("/rest/verifyPremiumReceipt", async (HttpContext c) =>
            {
                var f = await Form(c);
                return Fail(string.IsNullOrEmpty(f["calriraJwt"]) ? "Purchase token missing" : SignatureFailed);
            });

            // Garage: a summary (statistics) or a full backup; the reply is a StartupResponse carrying the session's auth.
            app.MapPost("/rest/garage", async (HttpContext c) =>
            {
                string body = await Body(c);
                bool summary = Bool(Q(c, "summaryOnly")) ?? false;
                JsonNode vehicles;
                try { vehicles = JsonNode.Parse(body); } catch { return Fail("Unable to read the garage"); }
                lock (store.Gate)
                {
                    var (s, u) = Current(c);
                    if (u == null || (!summary && (u.Pseudo || !u.EmailVerified))) return Fail("Please create an account or log in to back up your garage");
                    if (summary)
                    {
                        var stats = new JsonObject { ["Date"] = DateTime.UtcNow.ToString("O"), ["Vehicles"] = vehicles };
                        foreach (var k in new[] { "vehicles", "vehiclesArchived", "basic", "advanced", "salvage", "dvs", "photos" })
                            stats[k] = int.TryParse(Q(c, k), out int n) ? n : 0;
                        u.GarageStats = stats;
                    }
                    else
                    {
                        string dir = store.UserDir(u.Id, "backups");
                        File.WriteAllText(Path.Combine(dir, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".json"), vehicles.ToJsonString());
                        foreach (var old in Directory.GetFiles(dir).OrderByDescending(x => x).Skip(10)) File.Delete(old);
                    }
                    store.Save();
                    return Ok(new JsonObject { ["Auth"] = AuthJson(u, s), ["GarageStatsLevel"] = Settings["GarageStatsLevel"]?.DeepClone(), ["GarageAutoBackupEnabled"] = Settings["GarageAutoBackupEnabled"]?.DeepClone() });
                }
            });

            // Restore the newest backup.
            app.MapGet("/rest/garage", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    var u = Account(c);
                    if (u == null) return Fail("Please create an account or log in to restore your garage");
                    string latest = Directory.GetFiles(store.UserDir(u.Id, "backups")).OrderByDescending(x => x).FirstOrDefault();
                    return latest == null ? Fail("No garage backup was found for this account") : Ok(new JsonObject { ["Vehicles"] = JsonNode.Parse(File.ReadAllText(latest)) });
                }
            });

            // Photos.
            app.MapPost("/rest/image/{reg}", async (HttpContext c, string reg) =>
            {
                string body = await Body(c);
                byte[] bytes;
                try { bytes = Convert.FromBase64String(body.Trim()); } catch { return Fail("Unable to read the photo"); }
                lock (store.Gate)
                {
                    var (_, u) = Current(c);
                    if (u == null) return Fail(NeedAccount);
                    var img = new StoredImage { Id = Store.NewId(12), Owner = u.Id, Reg = VehicleData.Normalise(reg), ContentType = c.Request.ContentType?.Split(';')[0] ?? "image/jpeg", Created = DateTime.UtcNow };
                    Directory.CreateDirectory(Path.Combine(store.Dir, "images"));
                    File.WriteAllBytes(Path.Combine(store.Dir, "images", img.Id), bytes);
                    store.Db.Images.Add(img);
                    store.Save();
                    return Ok(new JsonObject { ["Id"] = img.Id, ["DateCreated"] = img.Created.ToString("O"), ["Downloads"] = 0, ["Errors"] = 0, ["Owner"] = u.Id, ["Missing"] = false });
                }
            });
            app.MapGet("/rest/image/metadata/{id}", (string id) =>
            {
                lock (store.Gate)
                {
                    bool present = store.Db.Images.Any(i => i.Id == id) && File.Exists(Path.Combine(store.Dir, "images", id));
                    return Ok(new JsonObject { ["Id"] = id, ["Missing"] = !present });
                }
            });
            app.MapGet("/rest/image/{id}", (string id) =>
            {
                lock (store.Gate)
                {
                    var img = store.Db.Images.FirstOrDefault(i => i.Id == id);
                    string file = Path.Combine(store.Dir, "images", id);
                    if (img == null || !File.Exists(file)) return Results.NotFound();
                    img.Downloads++;
                    img.LastDownloaded = DateTime.UtcNow;
                    store.Save();
                    return Results.File(File.ReadAllBytes(file), img.ContentType);
                }
            });

            // Number plates read from the photo.
            app.MapPost("/rest/anpr", async (HttpContext c) =>
            {
                string body = (await Body(c)).Trim();
                byte[] bytes;
                try { bytes = Convert.FromBase64String(body); } catch { bytes = Encoding.UTF8.GetBytes(body); }
                lock (store.Gate) { store.Db.Analytics["anpr"] = store.Db.Analytics.GetValueOrDefault("anpr") + 1; store.Save(); }
                return Ok(new JsonObject { ["list"] = data.Anpr(bytes) });
            });

            // Insurance quick quote, computed from the vehicle, for an account.
            app.MapGet("/rest/confused", (HttpContext c) =>
            {
                var v = data.Find(Q(c, "reg"));
                lock (store.Gate)
                {
                    var u = Account(c);
                    if (u == null) return Fail("You need to register or log in to get a quick quote: please register with GalveTor first");
                    if (v == null) return Fail("Vehicle lookup error: " + NotFound);
                    var q = u.Quotes.FirstOrDefault(x => x.Reg == v.Vrm && x.Received > DateTime.UtcNow.AddDays(-1));
                    bool cached = q != null && q.Received < DateTime.UtcNow.AddMinutes(-2);   // the app polls for 2 minutes after asking
                    if (q == null)
                    {
                        double age = (DateTime.Today - v.FirstRegistered).TotalDays / 365.25;
                        decimal avg = Math.Round((decimal)Math.Max(260, 380 + v.EngineCc * 0.11 + (v.Co2 ?? 150) * 0.6 - age * 9 + (v.Stolen != null ? 150 : 0)), 2);
                        q = new Quote { Id = Store.NewId(6), Reg = v.Vrm, Email = Q(c, "email") ?? u.Email, Average = avg, Received = DateTime.UtcNow };
                        u.Quotes.Add(q);
                        store.Save();
                    }
                    return Reply(QuoteJson(q, cached));
                }
            });
            app.MapGet("/rest/confused/collectByPushId", (HttpContext c) =>
            {
                lock (store.Gate)
                {
                    string id = Q(c, "quickQuoteId"), reg = VehicleData.Normalise(Q(c, "reg"));
                    var q = store.Db.Users.Values.SelectMany(x => x.Quotes).FirstOrDefault(x => x.Id == id && x.Reg == reg);
                    return q == null ? Fail("Quote not found") : Reply(QuoteJson(q, false));   // the answer the push announced
                }
            });

            // UX analytics counters (overall and per user).
            app.MapPost("/rest/uxanalytic", (HttpContext c) =>
            {
                string name = Q(c, "analytic") ?? "";
                lock (store.Gate)
                {
                    store.Db.Analytics[name] = store.Db.Analytics.GetValueOrDefault(name) + 1;
                    var (_, u) = Current(c);
                    if (u != null) u.Analytics[name] = u.Analytics.GetValueOrDefault(name) + 1;
                    store.Save();
                }
                return Ok();
            });

            // Auto-start telemetry, client logs.
            app.MapGet("/rest/autostart/{kind}", (HttpContext c, string kind) =>
            {
                lock (store.Gate)
                {
                    var entry = new JsonObject { ["Kind"] = kind, ["Time"] = DateTime.UtcNow.ToString("O"), ["InstallId"] = c.Request.Cookies["installId"] };
                    foreach (var q in c.Request.Query.Where(q => q.Key.Trim() != "_")) entry[q.Key] = q.Value.ToString();
                    store.Db.Telemetry.Add(entry);
                    store.Save();
                }
                return Ok();
            });
            app.MapPost("/rest/clientLogs", async (HttpContext c) =>
            {
                string text = await Body(c);
                string dir = Path.Combine(store.Dir, "logs");
                Directory.CreateDirectory(dir);
                string reason = Regex.Replace(Q(c, "reason") ?? "log", "[^A-Za-z0-9_-]", "_");
                File.WriteAllText(Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{reason}.txt"), text);
                return Ok();
            });
        }

        JsonObject QuoteJson(Quote q, bool cached)
        {
            string P(decimal d) => "£" + d.ToString("0.00", CultureInfo.InvariantCulture);
            decimal low = Math.Round(q.Average * 0.82m, 2), high = Math.Round(q.Average * 1.4m, 2), deposit = Math.Round(q.Average * 0.12m, 2), monthly = Math.Round((q.Average * 1.06m - deposit) / 11, 2);
            return new JsonObject
            {
                ["Success"] = true, ["QuoteLow"] = P(low), ["QuoteHigh"] = P(high), ["QuoteAverage"] = P(q.Average), ["Cached"] = cached, ["Received"] = q.Received.ToString("O"),
                ["Customer"] = true, ["QuickQuoteUrl"] = "https://www.confused.example/quick-quote/" + q.Id, ["VendorName"] = "confused", ["VendorVersion"] = 1,
                ["BrandName"] = "Example Insurance", ["Deposit"] = P(deposit), ["MonthlyPremium"] = P(monthly), ["NumberOfPayments"] = "11", ["TotalRepayable"] = P(deposit + monthly * 11),
                ["TotalExcess"] = "£350.00", ["LegalCover"] = "Optional", ["BreakdownCover"] = "Optional", ["CourtesyCover"] = "Included", ["WindscreenCover"] = "Included",
                ["DefactoRating"] = 4, ["ConfidenceLevel"] = 2, ["ConfusedShoveQuotesEnabled"] = Settings["ConfusedShoveQuotesEnabled"]?.DeepClone(),
            };
        }
    }
}
