/*
 * JSON shapes for a batch of contests: the request holds a contest list that starts empty, and
 * each contest has an optional numeric ID, a name and a short name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization; 

namespace evdaro.RaceResult.WebServer.Event
{
    /// <summary>
    /// External Contest model
    /// </summary>
    public class ContestMultiRequestModel
    {
        [JsonPropertyName("Contests")]
        public List<ContestModel> Contests { get; set; } = [];
    }

    /// <summary>
    /// External Contest model
    /// </summary>
    public class ContestModel
    {
        [JsonPropertyName("ID")]
        public int? Id { get; set; }
        [JsonPropertyName("Name")]
        public string Name { get; set; }
        
        [JsonPropertyName("NameShort")]
        public string NameShort { get; set; }

        /// <summary>
        /// Returns Name as it stands, so this can be null when no name was set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
