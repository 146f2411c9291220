// Stand-in backend replacement: the vehicle data file (data/vehicles.json) and the replies computed
// from it, written with the JSON names that the app's Newtonsoft models read.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GalveTor.Server
{
    public class MotItem { public string Text { get; set; } public string Type { get; set; } }

    public class MotTest
    {
        public DateTime Date { get; set; }
        public string Result { get; set; }
        public long Odometer { get; set; }
        public string Unit { get; set; }
        public long Number { get; set; }
        public List<MotItem> Failures { get; set; } = new();
        public List<MotItem> Advisories { get; set; } = new();
        public bool Passed => "PASS".Equals(Result, StringComparison.OrdinalIgnoreCase);
        public DateTime Expiry => Date.AddYears(1).AddDays(-1);
    }

    public class TaxInfo { public string Status { get; set; } public DateTime? Due { get; set; } }
    public class StolenInfo { public string Force { get; set; } public string ReportType { get; set; } public DateTime? Reported { get; set; } }

    public class Vehicle
    {
        public string Registration { get; set; }
        public string Vin { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Colour { get; set; }
        public string Fuel { get; set; }
        public int EngineCc { get; set; }
        public int? Co2 { get; set; }
        public string EuroStatus { get; set; }
        public string Wheelplan { get; set; }
        public string TypeApproval { get; set; }
        public string Body { get; set; }
        public int RevenueWeight { get; set; }
        public DateTime FirstRegistered { get; set; }
        public DateTime? Manufactured { get; set; }
        public DateTime? LastV5cIssued { get; set; }
        public int Keepers { get; set; }
        public TaxInfo Tax { get; set; } = new();
        public StolenInfo Stolen { get; set; }
        public List<MotTest> MotTests { get; set; } = new();
        public JsonObject Spec { get; set; }
        public JsonArray Finance { get; set; }   // outstanding finance agreements (advanced checks report them)
        public JsonArray Salvage { get; set; }   // salvage auction records (salvage checks report them)

        public string Vrm => VehicleData.Normalise(Registration);
        IEnumerable<MotTest> Newest => MotTests.OrderByDescending(t => t.Date);
        public DateTime? MotExpiry => MotTests.Count == 0 ? FirstRegistered.AddYears(3).AddDays(-1) : Newest.FirstOrDefault(t => t.Passed)?.Expiry;
        public bool IsSorn => "SORN".Equals(Tax.Status, StringComparison.OrdinalIgnoreCase);
        public bool IsTaxed => "Taxed".Equals(Tax.Status, StringComparison.OrdinalIgnoreCase) && Tax.Due >= DateTime.Today;

        /// <summary>A later MOT reading lower than an earlier one.</summary>
        public bool MileageAnomaly
        {
            get
            {
                long highest = 0;
                foreach (var t in MotTests.OrderBy(t => t.Date))
                {
                    if (t.Odometer < highest) return true;
                    highest = Math.Max(highest, t.Odometer);
                }
                return false;
            }
        }

        public int AverageMileage
        {
            get
            {
                var last = Newest.FirstOrDefault();
                double years = last == null ? 0 : (last.Date - FirstRegistered).TotalDays / 365.25;
                return years < 0.5 ? 0 : (int)(last.Odometer / years);
            }
        }

        public JsonNode VehicleDetailsJson()
        {
            var o = new JsonObject
            {
                ["Make"] = Make, ["Model"] = Model, ["Year"] = FirstRegistered.Year.ToString(), ["Registration"] = Vrm,
                ["DateOfRegistration"] = VehicleData.D(FirstRegistered), ["DateOfRegistrationDvla"] = VehicleData.D(FirstRegistered),
                ["Colour"] = Colour, ["Fuel"] = Fuel, ["Taxed"] = IsTaxed, ["TaxDueDate"] = VehicleData.D(Tax.Due),
                ["NoMotDataHeldByDvla"] = false, ["NoMotResultsReturnedByDvla"] = MotTests.Count == 0,
                ["Motd"] = MotExpiry >= DateTime.Today, ["MotExpiryDate"] = VehicleData.D(MotExpiry),
                ["MotMilesAndKms"] = MotTests.Any(t => t.Unit == "km") && MotTests.Any(t => t.Unit != "km"),
                ["MotQtyRecordedInMiles"] = MotTests.Count(t => t.Unit != "km"), ["MotQtyRecordedInKms"] = MotTests.Count(t => t.Unit == "km"),
                ["CylinderCapacity"] = EngineCc, ["ExportMarker"] = "No", ["VehicleTypeApproval"] = TypeApproval, ["Wheelplan"] = Wheelplan,
                ["EuroStatus"] = EuroStatus, ["LastV5CIssued"] = VehicleData.D(LastV5cIssued), ["RevenueWeight"] = RevenueWeight,
                ["DvsaResults"] = MotTests.Count > 0, ["DvlaResults"] = true, ["IsSorn"] = IsSorn, ["DvsaUnavailable"] = false,
                ["NotTaxedForOnRoadUse"] = IsSorn,
            };
            if (Co2 != null) o["CO2Emissions"] = Co2 + " g/km";
            if (MotTests.Count > 0) o["MotExpiryDateDvsa"] = VehicleData.D(MotExpiry);
            return o;
        }

        static string Item(MotItem i) =>
            i.Type is "MAJOR" or "DANGEROUS" or "MINOR" ? i.Text + " (" + i.Type + ")" : i.Text;

        public JsonArray MotJson() => new(Newest.Select(t =>
        {
            var o = new JsonObject
            {
                ["TestResult"] = t.Passed, ["TestDate"] = VehicleData.D(t.Date), ["Odometer"] = t.Odometer,
                ["MotNumber"] = t.Number, ["MotReference"] = t.Number.ToString(),
                ["DangerousCount"] = t.Failures.Concat(t.Advisories).Count(i => i.Type == "DANGEROUS"),
                ["AdvisoryNoticeItems"] = new JsonArray(t.Advisories.Select(i => (JsonNode)Item(i)).ToArray()),
                ["ReasonsForFailure"] = new JsonArray(t.Failures.Select(i => (JsonNode)Item(i)).ToArray()),
            };
            if (t.Passed) o["ExpiryDate"] = VehicleData.D(t.Expiry);
            if (t.Unit == "km") o["OdometerOriginal"] = t.Odometer + " km";
            return (JsonNode)o;
        }).ToArray());

        /// <summary>The free lookup (/rest/velmeVik): a VelmeVikModel.</summary>
        public JsonObject VelmeVikJson() => new()
        {
            ["Success"] = true,
            ["Sources"] = new JsonObject { ["Success"] = true, ["Dvla"] = "dvla", ["Dvsa"] = MotTests.Count > 0 ? "dvsa" : "none" },
            ["VehicleDetails"] = VehicleDetailsJson(),
            ["CalculatedMot"] = new JsonObject { ["MotDate"] = VehicleData.D(MotExpiry) },
            ["CalculatedTax"] = new JsonObject { ["TaxDate"] = VehicleData.D(Tax.Due) },
            ["VehicleMotData"] = MotJson(),
        };

        public bool FindVinMatch(string vin) => !string.IsNullOrWhiteSpace(vin) && string.Equals(Vin, vin.Trim(), StringComparison.OrdinalIgnoreCase);

        public JsonObject PoliceJson(bool vinGiven) => new()
        {
            ["IsStolen"] = Stolen != null, ["PoliceForce"] = Stolen?.Force, ["ReportType"] = Stolen?.ReportType,
            ["CreationDate"] = VehicleData.D(Stolen?.Reported), ["Make"] = Make, ["Model"] = Model, ["Vrm"] = Vrm, ["Vin"] = vinGiven ? Vin : null,
        };

        /// <summary>A delivered check (VehicleCheck) of the given level, as a paid check or a restore would carry it.</summary>
        public JsonObject CheckJson(string level, DateTime serverDate, string reference)
        {
            level = (level ?? "").Replace("_DISCOUNTED", "");
            bool dvs = level == "DETAILEDVEHICLESPEC";
            var age = DateTime.Today - FirstRegistered;
            string result = Stolen != null ? "FAIL" : MileageAnomaly ? "WARN" : "PASS";
            var check = new JsonObject
            {
                ["ProviderName"] = "GalveTor stand-in", ["VendorReference"] = reference, ["VendorDateOfCheck"] = VehicleData.D(serverDate),
                ["IsPass"] = result == "PASS", ["IsWarn"] = result == "WARN", ["IsFail"] = result == "FAIL", ["Result"] = result,
                ["IsBasicCheck"] = level == "BASIC", ["IsAdvancedCheck"] = level == "ADVANCED", ["IsSalvageCheck"] = level == "SALVAGE",
                ["IsDetailedVehicleSpec"] = dvs, ["ContainsDetailedVehicleSpec"] = dvs && Spec != null,
                ["IsSalvageCheckAvailable"] = true, ["ServerDate"] = serverDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), ["ProviderLatencyMs"] = 0,
                ["Stolen"] = new JsonObject { ["IsStolen"] = Stolen != null, ["Police"] = PoliceJson(false), ["Miaftr"] = new JsonObject { ["IsStolen"] = false, ["Vrm"] = Vrm } },
                ["DetailedInfo"] = new JsonObject
                {
                    ["BasicInformation"] = new JsonObject
                    {
                        ["Vrm"] = Vrm, ["Make"] = Make, ["Model"] = Model, ["Colour"] = Colour, ["IsUnderThreeYearsOld"] = age.TotalDays < 3 * 365.25,
                        ["VehicleAge"] = $"{(int)(age.TotalDays / 365.25)} years", ["HasVehicleAge"] = true, ["Cc"] = EngineCc.ToString(), ["Body"] = Body,
                        ["VehicleType"] = TypeApproval == "N1" ? "LIGHT GOODS VEHICLE" : "CAR", ["Fuel"] = Fuel, ["VinEndsWith"] = Vin?[^4..],
                        ["RegistrationPlateDate"] = VehicleData.D(FirstRegistered), ["ManufacturedDate"] = VehicleData.D(Manufactured),
                        ["AverageMileage"] = AverageMileage, ["MileageIssueIdentified"] = MileageAnomaly,
                        ["MileageAverageMessage"] = MileageAnomaly ? "A lower reading followed a higher one in the MOT history" : "Mileage readings are consistent",
                    },
                    ["EnvironmentalInformation"] = new JsonObject { ["Co2OutputOfVehicle"] = Co2?.ToString() },
                    ["PreviousKeepersInformation"] = new JsonObject { ["HasPreviousKeepers"] = Keepers > 1, ["QtyPreviousKeepers"] = Math.Max(0, Keepers - 1), ["V5cLogBookDate"] = VehicleData.D(LastV5cIssued) },
                },
            };
            if (level == "SALVAGE") check["SalvageResults"] = new JsonObject { ["Vrm"] = Vrm, ["DateOfCheck"] = VehicleData.D(serverDate), ["Results"] = Salvage?.DeepClone() ?? new JsonArray() };
            if (level == "ADVANCED") check["Finance"] = new JsonObject { ["IsIncluded"] = true, ["IsOutstanding"] = Finance?.Count > 0, ["QtyOutstanding"] = Finance?.Count ?? 0, ["Details"] = Finance?.DeepClone() ?? new JsonArray() };
            if (dvs && Spec != null)
            {
                var spec = Spec.DeepClone().AsObject();
                spec["Other"] ??= new JsonObject();
                spec["Other"]["GalveTorInternalSource"] = "H";
                check["DetailedVehicleSpec"] = spec;
            }
            return check;
        }

        static readonly string[] SpecFields = { "BodyStyle", "Cc", "EngineSizeLitres", "EngineCode", "MassInService", "MaxNetPower", "Acceleration0To62Mph", "Bhp", "DriveType",
            "Doors", "Gears", "Seats", "TransmissionType", "MaxSpeedMph", "CombinedMpg", "Length", "Width", "Height", "KerbWeightMin", "TyreOptions" };

        /// <summary>How much detailed spec data is held (the DvsAvailability of /rest/isVehicleCheckAvailable).</summary>
        public JsonObject DvsAvailabilityJson(int threshold)
        {
            var fields = SpecFields.Select(f =>
            {
                var v = Spec?["Dvla"]?[f] ?? Spec?["Other"]?[f];
                bool present = v is JsonArray a ? a.Count > 0 : !string.IsNullOrEmpty(v?.ToString());
                return (f, present);
            }).ToList();
            int qty = fields.Count(x => x.present);
            bool noTyres = !fields.Last().present;
            return new JsonObject
            {
                ["IsAvailable"] = qty >= threshold && !noTyres, ["NoTyreData"] = noTyres, ["UnableToDetermine"] = false, ["Motorhome"] = false,
                ["TooOld"] = FirstRegistered.Year < 1990, ["Motorcycle"] = false, ["NotEnoughFields"] = qty < threshold,
                ["QtyFieldsPresent"] = qty, ["QtyFieldsThreshold"] = threshold, ["PercentCoreFieldsPresent"] = qty * 100 / fields.Count,
                ["MaxFieldsExpected"] = fields.Count, ["QtyAllFieldsPresent"] = qty, ["PercentAllFieldsPresent"] = qty * 100 / fields.Count,
                ["Fields"] = new JsonArray(fields.Select(x => (JsonNode)new JsonObject { ["Present"] = x.present, ["Field"] = x.f }).ToArray()),
            };
        }
    }

    public class Order
    {
        public string Registration { get; set; }
        public string Level { get; set; }
        public string Email { get; set; }
        public string OrderCode { get; set; }
        public string AppleOrderId { get; set; }
        public string RestoreCode { get; set; }
        public DateTime Date { get; set; }
        public string Platform { get; set; }
    }

    public class VehicleData
    {
        public List<Vehicle> Vehicles { get; set; } = new();
        public List<Order> Orders { get; set; } = new();

        public static VehicleData Load(string file) =>
            JsonSerializer.Deserialize<VehicleData>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });

        /// <summary>Registrations arrive as typed: upper-case them and keep letters and digits only.</summary>
        public static string Normalise(string reg) => Regex.Replace((reg ?? "").ToUpperInvariant(), "[^A-Z0-9]", "");

        public Vehicle Find(string reg) { string r = Normalise(reg); return r.Length == 0 ? null : Vehicles.FirstOrDefault(v => v.Vrm == r); }

        public Vehicle FindByVin(string vin) => string.IsNullOrWhiteSpace(vin) ? null : Vehicles.FirstOrDefault(v => string.Equals(v.Vin, vin.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>Dates as the app's Newtonsoft models read them (no zone: local calendar dates).</summary>
        public static JsonNode D(DateTime? d) => d == null ? null : JsonValue.Create(d.Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));

        static readonly Regex PlateText = new(@"(?<![A-Z0-9])([A-Z]{2}[0-9]{2} ?[A-Z]{3}|[A-Z][1-9][0-9]{0,2} ?[A-Z]{3}|[A-Z]{3} ?[1-9][0-9]{0,2}[A-Z])(?![A-Z0-9])");

        /// <summary>Number plates found in a photo's bytes read as text (a plate written in the file or its metadata).</summary>
        public JsonArray Anpr(byte[] image)
        {
            string text = System.Text.Encoding.Latin1.GetString(image).ToUpperInvariant().Replace('_', ' ').Replace('-', ' ');
            var found = PlateText.Matches(text).Select(m => Normalise(m.Value)).Distinct()
                .Select(r => (vrm: r, confidence: Find(r) != null ? 94.0 : 62.0)).OrderByDescending(x => x.confidence).ToList();
            return new JsonArray(found.Select(x => (JsonNode)new JsonObject { ["vrm"] = x.vrm, ["confidence"] = x.confidence }).ToArray());
        }
    }
}
