/*
 * Upload reply deserialized from JSON; its single field wraps the Response payload.
 */
namespace Lanvodex.Cms.Sdk.Model
{
	public class ApiResponse
	{
		public Response response;
	}
}
