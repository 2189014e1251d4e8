// Stand-in for the product maker's file API clients (only the members the connector calls).
namespace Lanvodex.Api.File
{
    using System.Collections.Generic;
    using System.IO;
    using Lanvodex.Api.Authentication;
    using Lanvodex.Api.Model;

    public class FileApiClient : ApiClientBase
    {
        public FileApiClient(IAuthenticationStrategy auth, string projectId, string callbackUrl) : base(auth, projectId)
        {
        }

        public List<FileListItem> GetFilesList()
        {
            return Call<ListResult<FileListItem>>("GET", ProjectPath("/files")).items;
        }

        public void DeleteFile(string fileUri)
        {
            Call("DELETE", ProjectPath("/files?fileUri=" + Query(fileUri)));
        }

        public FileStatus GetFileStatus(string fileUri)
        {
            return Call<FileStatus>("GET", ProjectPath("/files/status?fileUri=" + Query(fileUri)));
        }

        public string GetFile(string fileUri, string localeId, string retrievalType)
        {
            using (var reader = new StreamReader(GetFileStream(fileUri, localeId, retrievalType)))
                return reader.ReadToEnd();
        }

        public Stream GetFileStream(string fileUri, string localeId, string retrievalType = null)
        {
            var path = "/files/translated?fileUri=" + Query(fileUri) + "&localeId=" + Query(localeId);
            if (!string.IsNullOrEmpty(retrievalType))
                path += "&retrievalType=" + Query(retrievalType);
            return new MemoryStream(Call("GET", ProjectPath(path)));
        }
    }

    public class PublishedFilesApiClient : ApiClientBase
    {
        public PublishedFilesApiClient(IAuthenticationStrategy auth, string projectId) : base(auth, projectId)
        {
        }

        public List<PublishedItem> GetRecentlyPublished()
        {
            return Call<ListResult<PublishedItem>>("GET", ProjectPath("/files/published")).items;
        }
    }
}
