/*
 * Binary resource upload: bytes, optional headers whose Content-Type is forwarded, and the rid.
 */
using System.IO;
using System.Net;

namespace Lanvodex.Cms.Sdk.Model
{
	public class ResourceUpload
	{
		public MemoryStream file { get; set; }
		public WebHeaderCollection headers { get; set; }
		public string rid { get; set; }
	}
}
