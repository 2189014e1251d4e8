/*
 * Upload operations CmsSdkClient calls, replaceable through its UploadManager property.
 */
using System.IO;
using System.Net;
using Lanvodex.Cms.Sdk.Model;

namespace Lanvodex.Cms.Sdk.Upload
{
	public interface IUploadManager
	{
		ApiResponse UploadData(string uri, string data);
		ApiResponse UploadFile(string uri, MemoryStream file, WebHeaderCollection headers);
	}
}
