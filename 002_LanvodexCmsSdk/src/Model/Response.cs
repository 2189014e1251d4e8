/*
 * Payload inside an ApiResponse: data, a status code string and messages.
 */
namespace Lanvodex.Cms.Sdk.Model
{
	public class Response
	{
		public string data { get; set; }
		public string code { get; set; }
		public string[] messages { get; set; }
	}
}
