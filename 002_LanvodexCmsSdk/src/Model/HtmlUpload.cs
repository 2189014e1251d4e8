/*
 * HTML page posted as JSON; rid only selects the upload URI and is not serialized, and publicUrl
 * is dropped when null.
 */
using Newtonsoft.Json;

namespace Lanvodex.Cms.Sdk.Model
{
	public class HtmlUpload
	{
        public string baseUrl { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string publicUrl { get; set; }
		public string body { get; set; }

        [JsonIgnore]
        public string rid { get; set; }
    }
}
