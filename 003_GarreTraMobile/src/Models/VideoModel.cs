/*
 * Maps one video entry from JSON with Newtonsoft.Json and notifies bound views when its vote count
 * or voted flag changes. BindingImage gives views a single image source, preferring the GIF and
 * falling back to Image, and it is left out of the JSON. Only Votes and IsVoted raise
 * PropertyChanged; the other properties change without notification.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace GarreTra.Mobile.Models
{
    public class VideoModel : INotifyPropertyChanged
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

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("place")]
        public string Place { get; set; }

        [JsonProperty("video")]
        public string Video { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        [JsonProperty("gif")]
        public string Gif { get; set; }

        [JsonIgnoreAttribute]
        public string BindingImage
        {
            get
            {
                // A Gif that is only whitespace counts as missing, so "" or " " falls back to
                // Image, which may itself be null.
                if (!string.IsNullOrWhiteSpace(Gif))
                    return Gif;
                else
                    return Image;
            }
        }

        [JsonProperty("watermarkVideo")]
        public string WaterMarkVideo { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        long votes { get; set; }
        /// <summary>
        /// Deserialization writes through this setter, so PropertyChanged is raised then as well.
        /// votes is only the storage behind this property.
        /// </summary>
        [JsonProperty("votes")]
        public long Votes
        {
            get
            {
                return votes;
            }
            set
            {
                votes = value;
                RaisePropertyChanged(nameof(Votes));
            }
        }


        /// <summary>
        /// The JSON key "isVoted" binds to this private property, so loading from JSON sets the
        /// flag without a change notification. Only assignments made through IsVoted notify.
        /// </summary>
        [JsonProperty("isVoted")]
        bool isVoted { get; set; }
        public bool IsVoted
        {
            get
            {
                return isVoted;
            }
            set
            {
                isVoted = value;
                RaisePropertyChanged(nameof(IsVoted));
            }
        }

        [JsonProperty("addedDate")]
        public DateTime AddedDate { get; set; }

        [JsonProperty("challengeId")]
        public long ChallengeId { get; set; }

        [JsonProperty("challengeTitle")]
        public string ChallengeTitle { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("tinyUrl")]
        public string TinyUrl { get; set; }

        [JsonProperty("approval")]
        public string Approval { get; set; }


        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("isUserFlagged")]
        public bool IsUserFlagged { get; set; }

        /// <summary>
        /// This is public, so callers can raise the event for any property name; with no
        /// subscribers it does nothing.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
