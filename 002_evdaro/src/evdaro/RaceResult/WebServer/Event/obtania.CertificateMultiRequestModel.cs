/*
 * Data shapes exchanged as JSON: an account with a numeric ID and a name, and a request carrying a
 * list of certificate names that starts empty rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event
{
    public class AccountModel
    {
        [JsonPropertyName("ID")]
        public int Id { get; set; }
        [JsonPropertyName("Name")]
        public string Name { get; set; }
    }
    
    public class CertificateMultiRequestModel
    {
        [JsonPropertyName("Certificates")]
        public List<string> Certificates { get; set; } = [];
    }

    public class CertificateModel
    {
        public string Name { get; set; }

        /// <summary>
        /// Falls back to an empty string when Name is null, as ToString does.
        /// </summary>
        public string ApiName => Name ?? string.Empty;
        
        public CertificateModel(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
