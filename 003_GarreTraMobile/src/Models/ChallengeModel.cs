/*
 * Maps a challenge from camelCase JSON: its title, theme, instructions, voting window, submission
 * date, status and disabled flag. Two JSON-ignored properties turn the stored dates into display
 * text.
 */
using System;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Models
{
   public class ChallengeModel
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("theme")]
        public string Theme { get; set; }

        [JsonProperty("votingStarts")]
        public DateTime VotingStarts { get; set; }

        [JsonProperty("votingEnds")]
        public DateTime VotingEnds { get; set; }

        [JsonProperty("submissionDate")]
        public DateTime SubmissionDate { get; set; }

        [JsonProperty("instructions")]
        public string Instructions { get; set; }

        [JsonProperty("votingStatus")]
        public string VotingStatus { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonIgnore]
        public string Timeline
        {
            // Converts both ends of the voting window with ToLocalTime; a value with Unspecified
            // kind is treated as UTC. Each end uses day, short month name, year and a 12-hour
            // clock with AM/PM.
            get
            {
                return $"{VotingStarts.ToLocalTime().ToString("dd MMM yyyy hh:mm tt")} to {VotingEnds.ToLocalTime().ToString("dd MMM yyyy hh:mm tt")}";
            }
        }
        [JsonIgnore]
        public string RemainingDays
        {
            get
            {
                // Only the date parts are subtracted, so the time of day never counts. For
                // example, a submission date three days after today's local date gives 3 and "3
                // days remaining", and yesterday gives -1, which falls through to "Closed".
                double remainingdays = (int)(SubmissionDate.Date - DateTime.Now.Date).TotalDays;
                if (remainingdays > 1)
                    return $"{remainingdays} days remaining";
                else if (remainingdays == 1)
                    return $"1 day remaining";
                else if (remainingdays == 0)
                    return $"Closing Today";
                else
                return $"Closed";
            }
        }


    }
}
