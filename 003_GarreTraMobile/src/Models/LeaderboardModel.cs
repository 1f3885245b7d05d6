/*
 * Models one leaderboard entry from camelCase JSON, with its position, votes, media links and the
 * challenge it belongs to. WinnerGroup bundles a list of entries under a challenge name and
 * timeline text, so a grouped list can show one header per challenge. Two JSON-ignored properties
 * derive display values, one choosing the image to show and one formatting the voting window.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace GarreTra.Mobile.Models
{
    public class WinnerGroup : List<LeaderboardModel>
    {
        public string ChallengeName { get; set; }
        public string TimeLine { get; set; }

        public List<LeaderboardModel> Winners { get; set; }
        /// <summary>
        /// The base List constructor copies the items of winners into this group, so later changes
        /// to that list do not alter the group. A null winners argument makes the base constructor
        /// throw.
        /// </summary>
        public WinnerGroup(string challengename, string timeline, List<LeaderboardModel> winners) : base(winners)
        {
            ChallengeName = challengename;
            TimeLine = timeline;
        }
    }

    public class LeaderboardModel
    {
        [JsonProperty("position")]
        public long Position { get; set; }

        [JsonProperty("votingStarts")]
        public DateTime VotingStarts { get; set; }

        [JsonProperty("votingEnds")]
        public DateTime VotingEnds { get; set; }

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

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        [JsonProperty("votes")]
        public long Votes { get; set; }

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


        [JsonProperty("gif")]
        public string Gif { get; set; }

        [JsonProperty("watermarkVideo")]
        public string WaterMarkVideo { get; set; }

        [JsonIgnore]
        public string BindingImage
        {
            get
            {
                // Prefers the animated image: the Gif text wins unless it is null, empty or
                // whitespace. Otherwise it returns Image, which may itself be null.
                if (!string.IsNullOrWhiteSpace(Gif))
                    return Gif;
                else
                return Image;
            }
        }
        [JsonIgnore]
        public string Timeline
        {
            get
            {
                // Produces the same text as ChallengeModel.Timeline. Each date goes through
                // ToLocalTime, so a value with Unspecified kind is treated as UTC, then it is
                // shown as day, short month name, year and 12-hour time with AM/PM.
                return $"{VotingStarts.ToLocalTime().ToString("dd MMM yyyy hh:mm tt")} to {VotingEnds.ToLocalTime().ToString("dd MMM yyyy hh:mm tt")}";
            }
        }
    }
}
