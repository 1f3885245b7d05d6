// Stand-in for the GarreTra backend server (reference/API.md): the JSON API under /v1/ that the app
// calls, the signed-URL upload and the media downloads, all computed from the in-memory Store.
// One setting (command line, environment or appsettings): Seed, the data file (default seed.json).
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Json;

namespace GarreTraServer
{
    public record Envelope(string StatusCode, [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] object Data, string Message, long TotalCount);

    public record UserOut(long Id, string Username, string Name, string Mobile, DateTime? Dob, string Email, long? CountryId,
        string ProfilePicture, string AccessToken = null);

    public record VideoOut(long Id, string Type, long UserId, string ProfilePicture, string Username, double Latitude, double Longitude, string Place,
        string Video, string Caption, long Votes, bool IsVoted, DateTime AddedDate, long? ChallengeId, string ChallengeTitle, string Url,
        string TinyUrl, string Approval, string Image, bool IsUserFlagged, long? Position = null, DateTime? VotingStarts = null, DateTime? VotingEnds = null);

    public record AppData([property: JsonPropertyName("VersionID")] long VersionId, [property: JsonPropertyName("VersionNumber")] string VersionNumber,
        [property: JsonPropertyName("Platform")] string Platform, [property: JsonPropertyName("ReleaseDate")] DateTime ReleaseDate,
        [property: JsonPropertyName("Mandatory")] bool Mandatory);

    public record PushResponse([property: JsonPropertyName("registrationID")] long RegistrationId, [property: JsonPropertyName("userID")] long? UserId,
        string Token, string EndpointArn, string ModifiedBy, DateTime DateAdded, DateTime DateModified);

    public record FileModel([property: JsonPropertyName("Url")] string Url, [property: JsonPropertyName("DownloadUrl")] string DownloadUrl,
        [property: JsonPropertyName("Headers")] Dictionary<string, string> Headers);

    public record ReportedVideo(long FlagId, long ReasonId, string Description, [property: JsonPropertyName("videoID")] long VideoId, string Status,
        [property: JsonPropertyName("authorUserID")] long AuthorUserId, [property: JsonPropertyName("reportUserID")] long ReportUserId, DateTime AddedDate);

    public record LoginIn(string Username, string Password);

    public record SignUpIn(string Username, string Password, string Name, DateTime? Dob, string Email, string Mobile, long? CountryId, string ProfilePicture);

    public record ProfileIn(string Name, string Mobile, DateTime? Dob, long? CountryId, string ProfilePicture);

    public record PasswordIn(string OldPassword, string NewPassword);

    public record PushIn(string Platform, string Token, string EndpointArn);

    public record SubmitIn(long ChallengeId, string Video, string Image, string Caption, string Place, double Latitude, double Longitude);

    public record FlagIn(long VideoId, long ReasonId, string Description);

    public static class Program
    {
        private static Store _store;

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 200_000_000);
            builder.Services.Configure<JsonOptions>(o =>
            {
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
                o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
            var app = builder.Build();
            _store = Store.Load(app.Configuration["Seed"]);
            app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(_store.MediaFolder, true));
            Console.WriteLine($"GarreTraServer: {_store.Users.Count} users, {_store.Videos.Count} videos, media in {_store.MediaFolder}");

            // Every /v1 call: the API key first (400, not 401, when wrong), then one request at a time.
            app.Use(async (ctx, next) =>
            {
                if (!ctx.Request.Path.StartsWithSegments("/v1"))
                {
                    await next();
                    return;
                }
                if (ctx.Request.Headers["HOMEVIDEO-API-KEY"] != "YOUR_API_KEY")
                {
                    await Reply(null, "Invalid API key", status: 400).ExecuteAsync(ctx);
                    return;
                }
                await _store.Gate.WaitAsync();
                try
                {
                    await next();
                }
                finally
                {
                    _store.Gate.Release();
                }
            });

            var v1 = app.MapGroup("/v1");
            MapAccount(v1);
            MapCatalogue(v1);
            MapVideos(v1);
            MapFiles(app, v1);
            app.Run();
        }

        private static void MapAccount(RouteGroupBuilder v1)
        {
            v1.MapPost("user/login", (HttpRequest req, LoginIn body) =>
            {
                var user = _store.Users.FirstOrDefault(u => Same(u.Username, body.Username) || Same(u.Email, body.Username));
                return user != null && user.CheckPassword(body.Password)
                    ? Reply(ToOut(user, req, _store.IssueToken(user)), "Login successful")
                    : Reply(null, "Invalid username or password");
            });
            v1.MapPost("user/signup", (HttpRequest req, SignUpIn body) =>
            {
                var problem = string.IsNullOrWhiteSpace(body.Username) ? "Username is required"
                    : _store.Users.Any(u => Same(u.Username, body.Username.Trim())) ? "Username already taken"
                    : string.IsNullOrWhiteSpace(body.Password) ? "Password is required"
                    : !_store.Countries.Any(c => c.Id == body.CountryId) ? "Please choose your nationality"
                    : null;
                if (problem != null)
                {
                    return Reply(null, problem);
                }
                var user = new User
                {
                    Id = _store.NextId(_store.Users, u => u.Id), Username = body.Username.Trim(), Name = body.Name, Email = body.Email,
                    Mobile = body.Mobile, Dob = body.Dob, CountryId = body.CountryId, Picture = _store.Adopt(body.ProfilePicture)
                };
                user.SetPassword(body.Password);
                _store.Users.Add(user);
                return Reply(ToOut(user, req, _store.IssueToken(user)), "Welcome to GarreTra");
            });
            v1.MapGet("User/availability", (string username) =>
            {
                var free = !string.IsNullOrWhiteSpace(username) && !_store.Users.Any(u => Same(u.Username, username.Trim()));
                return Reply(free, free ? "Username is available" : "Username already taken");
            });
            v1.MapGet("User", (HttpRequest req) =>
            {
                var viewer = Viewer(req);
                return viewer == null ? LogIn() : Reply(ToOut(viewer, req));
            });
            v1.MapPut("User", (HttpRequest req, ProfileIn body) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                if (body.CountryId != null && !_store.Countries.Any(c => c.Id == body.CountryId))
                {
                    return Reply(null, "Unknown country");
                }
                viewer.Name = body.Name ?? viewer.Name;
                viewer.Mobile = body.Mobile ?? viewer.Mobile;
                viewer.Dob = body.Dob ?? viewer.Dob;
                viewer.CountryId = body.CountryId ?? viewer.CountryId;
                viewer.Picture = _store.Adopt(body.ProfilePicture) ?? viewer.Picture;
                return Reply(ToOut(viewer, req), "Profile updated");
            });
            v1.MapPost("User/password", (HttpRequest req, PasswordIn body) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                if (!viewer.CheckPassword(body.OldPassword))
                {
                    return Reply(false, "Old password is incorrect");
                }
                if (string.IsNullOrWhiteSpace(body.NewPassword))
                {
                    return Reply(false, "The new password can't be empty");
                }
                viewer.SetPassword(body.NewPassword);
                return Reply(true, "Password changed");
            });
            v1.MapPost("Notification/Register", (HttpRequest req, PushIn body) =>
            {
                if (string.IsNullOrWhiteSpace(body.Token) || string.IsNullOrWhiteSpace(body.Platform))
                {
                    return Reply(null, "Platform and token are required");
                }
                var viewer = Viewer(req);
                var reg = _store.Pushes.FirstOrDefault(p => body.EndpointArn != null && p.EndpointArn == body.EndpointArn)
                    ?? _store.Pushes.FirstOrDefault(p => p.Token == body.Token);
                if (reg == null)
                {
                    reg = new PushRegistration { Id = _store.NextId(_store.Pushes, p => p.Id), EndpointArn = $"arn:standin:endpoint/{body.Platform}/{Guid.NewGuid()}" };
                    _store.Pushes.Add(reg);
                }
                reg.Token = body.Token;
                reg.UserId = viewer?.Id ?? reg.UserId;
                reg.ModifiedBy = viewer?.Username ?? "guest";
                reg.DateModified = DateTime.UtcNow;
                return Reply(new PushResponse(reg.Id, reg.UserId, reg.Token, reg.EndpointArn, reg.ModifiedBy, reg.DateAdded, reg.DateModified), "Registered");
            });
            v1.MapPost("Notification/Logout", (HttpRequest req, PushIn body) =>
            {
                foreach (var reg in _store.Pushes.Where(p => body.EndpointArn != null && p.EndpointArn == body.EndpointArn))
                {
                    reg.UserId = null;
                    reg.DateModified = DateTime.UtcNow;
                }
                _store.Tokens.Remove(Token(req) ?? "");
                return Reply(true, "Logged out");
            });
        }

        private static void MapCatalogue(RouteGroupBuilder v1)
        {
            v1.MapGet("country/list/{start:int}/{limit:int}", (int start, int limit) => Reply(Page(_store.Countries, start, limit), null, _store.Countries.Count));
            v1.MapGet("Version/latest/{platform}", (string platform) =>
            {
                var version = _store.Versions.FirstOrDefault(v => Same(v.Platform, platform));
                return Reply(version, version == null ? "No version for " + platform : null);
            });
            // The app always asks for the active ones (?active=true).
            v1.MapGet("Challenge/list", () =>
            {
                var list = _store.Challenges.Where(c => !c.Disabled && (c.SubmissionDate.Date >= DateTime.UtcNow.Date || c.VotingEnds > DateTime.UtcNow)).ToList();
                return Reply(list, null, list.Count);
            });
            v1.MapGet("Challenge/leaderboard/{start:int}/{limit:int}", (HttpRequest req, int start, int limit) =>
            {
                var viewer = Viewer(req);
                var rows = _store.Challenges.Where(c => !c.Disabled && c.VotingStarts <= DateTime.UtcNow).OrderByDescending(c => c.VotingEnds)
                    .SelectMany(c => Live().Where(v => v.ChallengeId == c.Id && v.Type == "Video")
                        .OrderByDescending(VotesOf).ThenBy(v => v.AddedDate).Take(4)
                        .Select((v, i) => Render(v, viewer, req, i + 1)))
                    .ToList();
                return Reply(Page(rows, start, limit), null, rows.Count);
            });
            v1.MapGet("Jury/list", (HttpRequest req) =>
            {
                var list = _store.Jury.Where(j => !j.Hidden).Select(j => j with { Picture = Media(j.Picture, req) }).ToList();
                return Reply(list, null, list.Count);
            });
            v1.MapGet("FlagVideos/reasons", () => Reply(_store.Reasons, null, _store.Reasons.Count));
        }

        private static void MapVideos(RouteGroupBuilder v1)
        {
            v1.MapGet("Videos/list/{start:int}/{limit:int}", (HttpRequest req, int start, int limit) =>
            {
                var viewer = Viewer(req);
                var feed = Live().OrderByDescending(v => v.AddedDate).ThenByDescending(v => v.Id).ToList();
                return Reply(Page(feed, start, limit).Select(v => Render(v, viewer, req)).ToList(), null, feed.Count);
            });
            v1.MapGet("Videos/my-videos/{start:int}/{limit:int}", (HttpRequest req, int start, int limit) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                var mine = _store.Videos.Where(v => !v.Deleted && v.UserId == viewer.Id).OrderByDescending(v => v.AddedDate).ToList();
                return Reply(Page(mine, start, limit).Select(v => Render(v, viewer, req)).ToList(), null, mine.Count);
            });
            v1.MapPost("Videos/submit", (HttpRequest req, SubmitIn body) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                var challenge = _store.Challenges.FirstOrDefault(c => c.Id == body.ChallengeId && !c.Disabled);
                var media = _store.Adopt(body.Video);
                if (challenge == null || challenge.SubmissionDate < DateTime.UtcNow)
                {
                    return Reply(null, "This challenge is not open for submissions");
                }
                if (media == null || !_store.Uploads.ContainsKey(media))
                {
                    return Reply(null, "Upload the video before posting it");
                }
                var video = new Video
                {
                    Id = _store.NextId(_store.Videos, v => v.Id), UserId = viewer.Id, ChallengeId = challenge.Id, Caption = body.Caption, Place = body.Place,
                    Latitude = body.Latitude, Longitude = body.Longitude, Media = media, Image = _store.Adopt(body.Image) ?? "placeholder.jpg",
                    TinyUrl = _store.NewTinyUrl()
                };
                _store.Videos.Add(video);
                return Reply(Render(video, viewer, req), "Your video was posted");
            });
            v1.MapGet("Videos/{id:long}/vote", (HttpRequest req, long id) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                var video = Live().FirstOrDefault(v => v.Id == id);
                var challenge = _store.Challenges.FirstOrDefault(c => c.Id == video?.ChallengeId);
                if (video == null || challenge == null)
                {
                    return Reply(false, "This video can't be voted on");
                }
                if (challenge.VotingStatus != "Open")
                {
                    return Reply(false, "Voting is closed for this challenge");
                }
                var added = _store.Votes.Add((viewer.Id, id));
                if (!added)
                {
                    _store.Votes.Remove((viewer.Id, id));
                }
                return Reply(true, added ? "Vote added" : "Vote removed");
            });
            v1.MapDelete("Videos/{id:long}", (HttpRequest req, long id) =>
            {
                var viewer = Viewer(req);
                if (viewer == null)
                {
                    return LogIn();
                }
                var video = _store.Videos.FirstOrDefault(v => v.Id == id && !v.Deleted);
                if (video == null || video.UserId != viewer.Id)
                {
                    return Reply(false, video == null ? "Video not found" : "You can only delete your own videos");
                }
                video.Deleted = true;
                _store.Votes.RemoveWhere(x => x.VideoId == id);
                return Reply(true, "Video deleted");
            });
            // Clicks and impressions are counted per video.
            v1.MapGet("Videos/{id:long}/{counter:regex(^(click|impress)$)}", (long id, string counter) =>
            {
                var video = _store.Videos.FirstOrDefault(v => v.Id == id && !v.Deleted);
                if (video != null && counter == "click")
                    video.Clicks++;
                else if (video != null)
                    video.Impressions++;
                return Reply(video != null, video != null ? null : "Video not found");
            });
            v1.MapGet("Videos/tinyUrl", (HttpRequest req, string id) =>
            {
                var viewer = Viewer(req);
                var code = (id ?? "").TrimEnd('/').Split('/').Last();
                var video = _store.Videos.FirstOrDefault(v => v.TinyUrl == code && !v.Deleted && (v.Approval == "Approved" || v.UserId == viewer?.Id));
                return video == null ? Reply(null, "Video not found") : Reply(Render(video, viewer, req));
            });
            v1.MapPost("FlagVideos", (HttpRequest req, FlagIn body) =>
            {
                var viewer = Viewer(req);
                var video = Live().FirstOrDefault(v => v.Id == body.VideoId);
                var reason = _store.Reasons.FirstOrDefault(r => r.Id == body.ReasonId);
                var problem = viewer == null ? "Please log in to report videos"
                    : video == null ? "Video not found"
                    : reason == null ? "Please choose a reason"
                    : reason == _store.Reasons.Last() && string.IsNullOrWhiteSpace(body.Description) ? "Please enter the additional info"
                    : video.UserId == viewer.Id ? "You can't report your own video"
                    : _store.Flags.Any(f => f.ReportUserId == viewer.Id && f.VideoId == video.Id) ? "You have already reported this video"
                    : null;
                if (problem != null)
                {
                    return Reply(null, problem);
                }
                var flag = new ReportedVideo(_store.NextId(_store.Flags, f => f.FlagId), reason.Id, body.Description, video.Id, "Pending", video.UserId, viewer.Id, DateTime.UtcNow);
                _store.Flags.Add(flag);
                return Reply(flag, "Thanks, the video was reported");
            });
        }

        private static void MapFiles(WebApplication app, RouteGroupBuilder v1)
        {
            v1.MapGet("File/GetCdnSignedUrl", (HttpRequest req, string file) =>
            {
                var name = (file ?? "").Replace('\\', '/').Split('/').Last();
                if (name.Length == 0)
                {
                    return Reply(null, "A file name is required");
                }
                var upload = _store.NewUpload(name);
                return Reply(new FileModel($"{BaseUrl(req)}/upload/{upload.Key}?sig={upload.Signature}", $"{BaseUrl(req)}/files/{upload.Key}", new Dictionary<string, string>()));
            });
            app.MapPut("/upload/{key}", async (HttpRequest req, string key, string sig) =>
            {
                Upload upload;
                await _store.Gate.WaitAsync();
                try
                {
                    _store.Uploads.TryGetValue(key, out upload);
                    if (upload == null || upload.Uploaded || upload.Signature != sig)
                    {
                        return Results.Problem(upload == null ? "Unknown upload" : upload.Uploaded ? "Already uploaded" : "Bad signature", statusCode: upload == null ? 404 : upload.Uploaded ? 409 : 403);
                    }
                    upload.Signature = null;
                }
                finally
                {
                    _store.Gate.Release();
                }
                await using (var file = File.Create(upload.Path))
                {
                    await req.Body.CopyToAsync(file);
                }
                upload.Uploaded = true;
                return Results.Ok();
            });
            app.MapGet("/files/{key}", (string key) =>
                _store.Uploads.TryGetValue(key, out var upload) && upload.Uploaded
                    ? Results.File(upload.Path, Store.ContentTypeOf(key), enableRangeProcessing: true)
                    : Results.NotFound());
        }

        private static IResult Reply(object data, string message = null, long total = 0, int status = 200) =>
            Results.Json(new Envelope(status.ToString(), data, message, total), statusCode: status);

        private static IResult LogIn() => Reply(null, "Please log in", status: 401);

        private static bool Same(string a, string b) => a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static List<T> Page<T>(List<T> all, int start, int limit) => all.Skip(Math.Max(start, 0)).Take(limit <= 0 ? int.MaxValue : limit).ToList();

        private static IEnumerable<Video> Live() => _store.Videos.Where(v => !v.Deleted && v.Approval == "Approved");

        private static long VotesOf(Video v) => _store.Votes.Count(x => x.VideoId == v.Id);

        private static string Token(HttpRequest req)
        {
            var header = req.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? header.Substring(6).Trim() : "";
            return token.Length == 0 ? null : token;
        }

        /// <summary>
        /// The signed-in user of the request, or null for a guest (a bare "Bearer") or an unknown token.
        /// </summary>
        private static User Viewer(HttpRequest req) =>
            _store.Tokens.TryGetValue(Token(req) ?? "", out var id) ? _store.Users.FirstOrDefault(u => u.Id == id) : null;

        private static string BaseUrl(HttpRequest req) => $"{req.Scheme}://{req.Host}";

        private static string Media(string stored, HttpRequest req) =>
            stored == null ? null : stored.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? stored : $"{BaseUrl(req)}/files/{stored}";

        private static UserOut ToOut(User u, HttpRequest req, string token = null) =>
            new UserOut(u.Id, u.Username, u.Name, u.Mobile, u.Dob, u.Email, u.CountryId, Media(u.Picture, req), token);

        private static VideoOut Render(Video v, User viewer, HttpRequest req, long? position = null)
        {
            var author = _store.Users.FirstOrDefault(u => u.Id == v.UserId);
            var challenge = _store.Challenges.FirstOrDefault(c => c.Id == v.ChallengeId);
            var flagged = viewer != null && _store.Flags.Any(f => f.ReportUserId == viewer.Id && f.AuthorUserId == v.UserId);
            return new VideoOut(v.Id, v.Type, v.UserId, Media(author?.Picture, req), author?.Username, v.Latitude, v.Longitude, v.Place, Media(v.Media, req),
                v.Caption, VotesOf(v), viewer != null && _store.Votes.Contains((viewer.Id, v.Id)), v.AddedDate, v.ChallengeId, challenge?.Title, v.Url,
                v.TinyUrl, v.Approval, Media(v.Image, req), flagged, position, position == null ? null : challenge?.VotingStarts, position == null ? null : challenge?.VotingEnds);
        }
    }
}
