/*
 * JSON shapes for a challenge result. WinnerModel holds four ranked Item entries together with the
 * challenge id and four numeric fields, First to Fourth. Item is a plain copy of the video fields
 * without change notification. Keys missing from the JSON leave defaults: null for text and items,
 * 0 for numbers and DateTime.MinValue for AddedDate.
 */
using Newtonsoft.Json;
using System;

namespace GarreTra.Mobile.Models
{
    public class WinnerModel
    {
        [JsonProperty("firstItem")]
        public Item FirstItem { get; set; }

        [JsonProperty("secondItem")]
        public Item SecondItem { get; set; }

        [JsonProperty("thirdItem")]
        public Item ThirdItem { get; set; }

        [JsonProperty("fourthItem")]
        public Item FourthItem { get; set; }

        [JsonProperty("challengeId")]
        public long ChallengeId { get; set; }

        [JsonProperty("first")]
        public long First { get; set; }

        [JsonProperty("second")]
        public long Second { get; set; }

        [JsonProperty("third")]
        public long Third { get; set; }

        [JsonProperty("fourth")]
        public long Fourth { get; set; }

    }

    /// <summary>
    /// Compared with VideoModel, Item has no location, gif, image, watermark, tinyUrl or flag
    /// fields. It raises no PropertyChanged, so vote changes are not pushed to bound views.
    /// </summary>
    public class Item
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("profilePicture")]
        public string ProfilePicture { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("place")]
        public string Place { get; set; }

        [JsonProperty("video")]
        public string Video { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        [JsonProperty("votes")]
        public long Votes { get; set; }

        /// <summary>
        /// This is a plain auto-property, so unlike in VideoModel the "isVoted" key maps straight
        /// to the public member.
        /// </summary>
        [JsonProperty("isVoted")]
        public bool IsVoted { get; set; }

        [JsonProperty("addedDate")]
        public DateTime AddedDate { get; set; }

        [JsonProperty("challengeId")]
        public long ChallengeId { get; set; }

        [JsonProperty("challengeTitle")]
        public string ChallengeTitle { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("approval")]
        public string Approval { get; set; }
    }
}
