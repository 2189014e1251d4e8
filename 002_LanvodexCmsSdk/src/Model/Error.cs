/*
 * JSON body that SendError posts to report a failed resource request.
 */
namespace Lanvodex.Cms.Sdk.Model
{
	public class Error
	{
		public string state { get; set; }
		public string uri { get; set; }
		public string rid { get; set; }
		public int httpCode { get; set; }
		public string[] messages { get; set; }
	}
}
