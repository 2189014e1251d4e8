// Stand-in for the product maker's batch API client (only the members the connector calls).
namespace Lanvodex.Api.Batch
{
    using System;
    using Lanvodex.Api.Authentication;
    using Lanvodex.Api.Model;

    public class BatchApiClient : ApiClientBase
    {
        private readonly string callbackUrl;

        public BatchApiClient(IAuthenticationStrategy auth, string projectId, string callbackUrl) : base(auth, projectId)
        {
            this.callbackUrl = callbackUrl;
        }

        public BatchResponse Create(CreateBatch batch)
        {
            return Call<BatchResponse>("POST", ProjectPath("/batches"), new { batch.translationJobUid, batch.authorize, callbackUrl = callbackUrl ?? string.Empty });
        }

        public void Execute(string batchUid)
        {
            Call("POST", ProjectPath("/batches/" + Query(batchUid) + "/execute"), new { });
        }

        public BatchUploadResult UploadFile(string filePath, string fileUri, string fileType, string localeIds, bool authorize, string batchUid)
        {
            return UploadFile(new BatchUpload { FilePath = filePath, FileUri = fileUri, FileType = fileType, LocaleIds = localeIds, Authorize = authorize, BatchUid = batchUid });
        }

        public virtual BatchUploadResult UploadFile(BatchUpload batch)
        {
            var body = new
            {
                fileUri = batch.FileUri,
                fileType = batch.FileType,
                localeIds = (batch.LocaleIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                authorize = batch.Authorize,
                content = Convert.ToBase64String(System.IO.File.ReadAllBytes(batch.FilePath))
            };
            return Call<BatchUploadResult>("POST", ProjectPath("/batches/" + Query(batch.BatchUid) + "/file"), body);
        }
    }
}
