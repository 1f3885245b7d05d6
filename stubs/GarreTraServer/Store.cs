// Stand-in for the GarreTra backend's database and media storage (reference/API.md §6.2): the state
// lives in memory, seeded at start from seed.json (dates relative to the start); the seeded media are
// small real clips and pictures that ffmpeg makes at start in a temporary folder.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;

namespace GarreTraServer
{
    public record Country(int Id, string Name);

    public record Challenge(long Id, string Title, string Theme, string Instructions, DateTime SubmissionDate,
        DateTime VotingStarts, DateTime VotingEnds, bool Disabled)
    {
        public string VotingStatus => DateTime.UtcNow < VotingStarts ? "Upcoming" : DateTime.UtcNow <= VotingEnds ? "Open" : "Closed";
    }

    public record JuryMember(long Id, string Name, string Picture, string Description, string SocialHandle, bool Hidden);

    public record ReportingReason(long Id, string Reason);

    public class User
    {
        public long Id;
        public string Username, Salt, PasswordHash, Name, Email, Mobile, Picture;
        public DateTime? Dob;
        public long? CountryId;

        public void SetPassword(string password)
        {
            Salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            PasswordHash = Hash(password);
        }

        public bool CheckPassword(string password) => password != null && Hash(password) == PasswordHash;

        private string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Salt + password)));
    }

    public class Video
    {
        public long Id, UserId, Clicks, Impressions;
        public double Latitude, Longitude;
        public long? ChallengeId;
        public string Type = "Video", Caption, Place, Media, Image, Url, TinyUrl, Approval = "Approved";
        public DateTime AddedDate = DateTime.UtcNow;
        public bool Deleted;
    }

    public class PushRegistration
    {
        public long Id;
        public long? UserId;
        public string Token, EndpointArn, ModifiedBy;
        public DateTime DateAdded = DateTime.UtcNow, DateModified = DateTime.UtcNow;
    }

    public class Upload
    {
        public string Key, Path, Signature;
        public bool Uploaded;
    }

    /// <summary>
    /// The server's whole state. Callers hold <see cref="Gate"/> while they read or change it.
    /// </summary>
    public class Store
    {
        private static readonly FileExtensionContentTypeProvider _types = new FileExtensionContentTypeProvider();

        public readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
        public List<Country> Countries = new();
        public List<Challenge> Challenges = new();
        public List<JuryMember> Jury = new();
        public List<ReportingReason> Reasons = new();
        public List<AppData> Versions = new();
        public List<User> Users = new();
        public List<Video> Videos = new();
        public List<ReportedVideo> Flags = new();
        public List<PushRegistration> Pushes = new();
        public HashSet<(long UserId, long VideoId)> Votes = new();
        public Dictionary<string, long> Tokens = new();
        public Dictionary<string, Upload> Uploads = new();
        public string MediaFolder;

        public long NextId<T>(IEnumerable<T> rows, Func<T, long> id) => rows.Select(id).DefaultIfEmpty(0).Max() + 1;

        public string IssueToken(User user)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Tokens[token] = user.Id;
            return token;
        }

        public string NewTinyUrl()
        {
            string code;
            do
            {
                code = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 7);
            }
            while (Videos.Any(v => v.TinyUrl == code));
            return code;
        }

        public Upload NewUpload(string originalName)
        {
            var ext = Path.GetExtension(originalName).ToLowerInvariant();
            var key = Guid.NewGuid().ToString("N") + ext;
            var upload = new Upload
            {
                Key = key,
                Path = Path.Combine(MediaFolder, key),
                Signature = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant()
            };
            Uploads[key] = upload;
            return upload;
        }

        public static string ContentTypeOf(string key) => _types.TryGetContentType(key, out var type) ? type : "application/octet-stream";

        /// <summary>
        /// Turns a media URL sent by the app into what is stored: the key of an upload of this server
        /// (so it is served from whatever host asks later), another http(s) URL as is, anything else null.
        /// </summary>
        public string Adopt(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                return null;
            }
            var key = uri.AbsolutePath.StartsWith("/files/") ? uri.AbsolutePath.Substring(7) : null;
            return key != null && Uploads.TryGetValue(key, out var upload) && upload.Uploaded ? key : url;
        }

        public static Store Load(string seedPath)
        {
            CheckFfmpeg();
            seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var now = DateTime.UtcNow;
            var store = new Store { MediaFolder = Path.Combine(Path.GetTempPath(), "garretra-server-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(store.MediaFolder);

            var jobs = new List<(string Key, string Args)>();
            string Picture(string name, string color)
            {
                jobs.Add((name, $"-f lavfi -i color=c={color}:s=256x256:d=1 -frames:v 1"));
                return name;
            }
            for (int i = 0; i < seed.Clips.Count; i++)
            {
                jobs.Add(($"seed-clip{i}.mp4", $"-f lavfi -i {seed.Clips[i]}=duration=3:size=320x240:rate=25 -f lavfi -i sine=frequency={440 + 110 * i}:duration=3 -shortest -c:v libx264 -preset ultrafast -pix_fmt yuv420p -c:a aac -movflags +faststart"));
            }
            Picture("placeholder.jpg", "gray");

            store.Countries = seed.Countries;
            store.Reasons = seed.Reasons;
            store.Challenges = seed.Challenges.Select(c => new Challenge(c.Id, c.Title, c.Theme, c.Instructions, now.AddDays(c.SubmissionDays),
                now.AddDays(c.VotingStartsDays), now.AddDays(c.VotingEndsDays), c.Disabled)).ToList();
            store.Jury = seed.Jury.Select(j => new JuryMember(j.Id, j.Name, Picture($"seed-jury{j.Id}.jpg", j.Color), j.Description, j.SocialHandle, j.Hidden)).ToList();
            store.Versions = seed.Versions.Select(v => new AppData(v.VersionId, v.VersionNumber, v.Platform, now.AddDays(-v.ReleasedDaysAgo), v.Mandatory)).ToList();
            foreach (var u in seed.Users)
            {
                var user = new User { Id = u.Id, Username = u.Username, Name = u.Name, Email = u.Email, Mobile = u.Mobile, Dob = u.Dob == null ? null : DateTime.SpecifyKind(u.Dob.Value, DateTimeKind.Utc), CountryId = u.CountryId };
                user.Picture = Picture($"seed-user{u.Id}.jpg", u.Color);
                user.SetPassword(u.Password);
                store.Users.Add(user);
            }
            foreach (var v in seed.Videos)
            {
                var video = new Video
                {
                    Id = store.NextId(store.Videos, x => x.Id), UserId = v.UserId, ChallengeId = v.ChallengeId, Type = v.Type ?? "Video", Url = v.Url,
                    Caption = v.Caption, Place = v.Place, Latitude = v.Latitude, Longitude = v.Longitude, Approval = v.Approval ?? "Approved",
                    Media = $"seed-clip{v.Clip}.mp4", Image = $"seed-clip{v.Clip}.jpg", AddedDate = now.AddDays(-v.DaysAgo), TinyUrl = store.NewTinyUrl()
                };
                store.Videos.Add(video);
                foreach (var voter in v.Voters ?? new List<long>())
                {
                    store.Votes.Add((voter, video.Id));
                }
            }

            try
            {
                Parallel.ForEach(jobs, job => Ffmpeg($"{job.Args} \"{Path.Combine(store.MediaFolder, job.Key)}\""));
                Parallel.For(0, seed.Clips.Count, i => Ffmpeg($"-ss 1 -i \"{Path.Combine(store.MediaFolder, $"seed-clip{i}.mp4")}\" -frames:v 1 \"{Path.Combine(store.MediaFolder, $"seed-clip{i}.jpg")}\""));
            }
            catch
            {
                Directory.Delete(store.MediaFolder, true);
                throw;
            }
            foreach (var file in Directory.GetFiles(store.MediaFolder))
            {
                var key = Path.GetFileName(file);
                store.Uploads[key] = new Upload { Key = key, Path = file, Uploaded = true };
            }
            return store;
        }

        private static void CheckFfmpeg()
        {
            try
            {
                Ffmpeg("-version");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("GarreTraServer needs ffmpeg to make its seed media: apt-get install -y ffmpeg", e);
            }
        }

        private static void Ffmpeg(string args)
        {
            using var process = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + args) { RedirectStandardError = true, RedirectStandardOutput = true });
            _ = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"ffmpeg {args} failed: {error}");
            }
        }

        private record Seed(List<Country> Countries, List<SeedChallenge> Challenges, List<SeedJury> Jury, List<ReportingReason> Reasons,
            List<SeedVersion> Versions, List<SeedUser> Users, List<string> Clips, List<SeedVideo> Videos);

        private record SeedChallenge(long Id, string Title, string Theme, string Instructions, double SubmissionDays, double VotingStartsDays, double VotingEndsDays, bool Disabled);

        private record SeedJury(long Id, string Name, string Color, string Description, string SocialHandle, bool Hidden);

        private record SeedVersion(long VersionId, string Platform, string VersionNumber, int ReleasedDaysAgo, bool Mandatory);

        private record SeedUser(long Id, string Username, string Password, string Name, string Email, string Mobile, DateTime? Dob, long? CountryId, string Color);

        private record SeedVideo(long UserId, long? ChallengeId, string Type, string Url, int Clip, string Caption, string Place, double Latitude,
            double Longitude, double DaysAgo, string Approval, List<long> Voters);
    }
}
