/*
 * Shape of file-endpoint replies: two addresses and a header map, each bound to a JSON key spelled
 * like its property.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarreTra.Mobile.Services.FileUpload
{
    public class FileModel
    {
        [JsonProperty("Url")]
        public Uri Url { get; set; }

        [JsonProperty("DownloadUrl")]
        public Uri DownloadUrl { get; set; }

        [JsonProperty("Headers")]
        public Dictionary<string, string> Headers { get; set; }
    }
}
