using System;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Models
{
    /// <summary>
    /// Combines a flag report with the reported video's fields. Most text-like fields are typed
    /// object, so Newtonsoft stores a JSON string or number as a boxed primitive, an object or
    /// array as a JObject or JArray, and null as null; callers must cast or call ToString before
    /// use. AddedDate is a DateTimeOffset, unlike the DateTime fields elsewhere, so the sender's
    /// offset is kept. The record carries two sets of ids: FlagId, ReasonId, VideoId, AuthorUserId
    /// and ReportUserId, plus Id and UserId from the video shape. TotalCount sits on each item
    /// rather than only on the envelope.
    /// </summary>
    public class ReportedVideoModel
    {

        [JsonProperty("flagId")]
        public long FlagId { get; set; }

        [JsonProperty("reasonId")]
        public long ReasonId { get; set; }

        [JsonProperty("description")]
        public object Description { get; set; }

        [JsonProperty("videoID")]
        public long VideoId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("authorUserID")]
        public long AuthorUserId { get; set; }

        [JsonProperty("reportUserID")]
        public long ReportUserId { get; set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("type")]
        public object Type { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("profilePicture")]
        public object ProfilePicture { get; set; }

        [JsonProperty("username")]
        public object Username { get; set; }

        [JsonProperty("place")]
        public object Place { get; set; }

        [JsonProperty("video")]
        public object Video { get; set; }

        [JsonProperty("thumbnail")]
        public object Thumbnail { get; set; }

        [JsonProperty("image")]
        public object Image { get; set; }

        [JsonProperty("gif")]
        public object Gif { get; set; }

        [JsonProperty("caption")]
        public object Caption { get; set; }

        [JsonProperty("votes")]
        public long Votes { get; set; }

        [JsonProperty("isVoted")]
        public bool IsVoted { get; set; }

        [JsonProperty("addedDate")]
        public DateTimeOffset AddedDate { get; set; }

        [JsonProperty("challengeId")]
        public long ChallengeId { get; set; }

        [JsonProperty("challengeTitle")]
        public object ChallengeTitle { get; set; }

        [JsonProperty("url")]
        public object Url { get; set; }

        [JsonProperty("tinyUrl")]
        public object TinyUrl { get; set; }
    }
}
