/*
 * Posts JSON or raw bytes with a new WebClient per call and reads the reply as UTF-8 JSON into an
 * ApiResponse. WebClient throws WebException on an error status, so callers see exceptions rather
 * than error responses.
 */
using Newtonsoft.Json;
using Lanvodex.Cms.Sdk.Model;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Lanvodex.Cms.Sdk.Upload
{
	public class UploadManager : IUploadManager
	{
		private const string ContentTypeHeader = "Content-Type";

		public virtual ApiResponse UploadData(string uri, string data)
		{
			byte[] dataBytes = Encoding.UTF8.GetBytes(data);

			using (WebClient client = new WebClient())
			{
				client.Headers.Add(ContentTypeHeader, "application/json");
				byte[] responseBytes = client.UploadData(uri, "POST", dataBytes);
				// The response is UTF-8 JSON, like the request.
				string responseString = Encoding.UTF8.GetString(responseBytes);
				return JsonConvert.DeserializeObject<ApiResponse>(responseString);
			}
		}

		public virtual ApiResponse UploadFile(string uri, MemoryStream stream, WebHeaderCollection headers)
		{
			using (WebClient client = new WebClient())
			{
				if (headers != null && headers[ContentTypeHeader] != null)
				{
                    client.Headers.Set(ContentTypeHeader, headers[ContentTypeHeader]);
				}

				// The two-argument UploadData sends POST; only the caller's Content-Type is
				// copied, any other headers are ignored.
				byte[] responseBytes = client.UploadData(uri, stream.ToArray());
				string responseString = Encoding.UTF8.GetString(responseBytes);
				return JsonConvert.DeserializeObject<ApiResponse>(responseString);
			}
		}
	}
}
