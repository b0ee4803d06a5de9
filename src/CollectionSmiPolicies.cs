/*
 * Maps a JSON document holding a timestamp, a version string and a list of platforms onto public
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common
{
    public class CollectionSmiPolicies
    {
        [JsonProperty("TimeStamp")]
        public string TimeStamp;

        [JsonProperty("Version")]
        public string Version;
        [JsonProperty("PlatformsList")]
        public List<Platform> PlatformsList;
    }
}
