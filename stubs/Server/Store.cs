// Stand-in backend replacement: the server's own state on disk (users, sessions, photos, backups,
// search statistics, analytics). One JSON file (db.json) plus folders for photos, backups, mails and logs.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GalveTor.Server
{
    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string Salt { get; set; }
        public bool Pseudo { get; set; }
        public bool EmailVerified { get; set; }
        public string VerifyToken { get; set; }
        public string ResetToken { get; set; }
        public string InstallId { get; set; }
        public DateTime Created { get; set; }
        public string LastVersion { get; set; }
        public string PushToken { get; set; }
        public Dictionary<string, bool?> Marketing { get; set; } = new();
        public Dictionary<string, int> Searches { get; set; } = new();
        public string SearchDay { get; set; }
        public int SearchesToday { get; set; }
        public Dictionary<string, int> Analytics { get; set; } = new();
        public Dictionary<string, int> VinAttempts { get; set; } = new();
        public List<string> VerifiedVins { get; set; } = new();
        public List<Quote> Quotes { get; set; } = new();
        public JsonNode GarageStats { get; set; }
    }

    public class Session
    {
        public string Cookie { get; set; }
        public string UserId { get; set; }
        public DateTime Expiry { get; set; }
    }

    public class StoredImage
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        public string Reg { get; set; }
        public string ContentType { get; set; }
        public DateTime Created { get; set; }
        public DateTime? LastDownloaded { get; set; }
        public long Downloads { get; set; }
    }

    public class Quote
    {
        public string Id { get; set; }
        public string Reg { get; set; }
        public string Email { get; set; }
        public decimal Average { get; set; }
        public DateTime Received { get; set; }
    }

    public class Db
    {
        public Dictionary<string, User> Users { get; set; } = new();
        public List<Session> Sessions { get; set; } = new();
        public List<StoredImage> Images { get; set; } = new();
        public Dictionary<string, int> Analytics { get; set; } = new();
        public Dictionary<string, int> Searches { get; set; } = new();
        public List<JsonNode> Telemetry { get; set; } = new();
    }

    public class Store
    {
        static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };
        public readonly object Gate = new();
        public string Dir { get; }
        public Db Db { get; }

        public Store(string dir)
        {
            Dir = dir;
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "db.json");
            Db = File.Exists(file) ? JsonSerializer.Deserialize<Db>(File.ReadAllText(file)) ?? new Db() : new Db();
        }

        public void Save()
        {
            string file = Path.Combine(Dir, "db.json");
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(Db, Indented));
            File.Move(file + ".tmp", file, true);
        }

        public string UserDir(string userId, string sub)
        {
            string d = Path.Combine(Dir, "users", userId, sub);
            Directory.CreateDirectory(d);
            return d;
        }

        public static string NewId(int bytes = 8) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public static string Hash(string password, string salt) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + (password ?? ""))));

        public User FindByEmail(string email) =>
            email == null ? null : Db.Users.Values.FirstOrDefault(u => !u.Pseudo && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public (Session, User) SessionOf(string cookie)
        {
            var s = cookie == null ? null : Db.Sessions.FirstOrDefault(x => x.Cookie == cookie && x.Expiry > DateTime.UtcNow);
            return s != null && Db.Users.TryGetValue(s.UserId, out var u) ? (s, u) : (null, null);
        }

        public Session NewSession(User user, int days)
        {
            // The app takes the user id as the part of the cookie before the first "-".
            var s = new Session { Cookie = user.Id + "-" + NewId(16), UserId = user.Id, Expiry = DateTime.UtcNow.AddDays(days) };
            Db.Sessions.Add(s);
            return s;
        }

        /// <summary>Writes a mail the stand-in cannot send: to the console and to mail/&lt;address&gt;.txt.</summary>
        public void Mail(string to, string subject, string body)
        {
            string d = Path.Combine(Dir, "mail");
            Directory.CreateDirectory(d);
            string text = $"To: {to}\nSubject: {subject}\nDate: {DateTime.UtcNow:O}\n\n{body}\n\n";
            File.AppendAllText(Path.Combine(d, to.ToLowerInvariant() + ".txt"), text);
            Console.WriteLine("[server mail] " + text.Replace("\n", " | "));
        }
    }
}
