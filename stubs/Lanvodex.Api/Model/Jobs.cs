// Stand-in for the product maker's job and batch models (only the members the connector calls).
using System.Collections.Generic;

namespace Lanvodex.Api.Model
{
    public class Job
    {
        public string translationJobUid { get; set; }
        public string jobName { get; set; }
        public string jobStatus { get; set; }
        public string dueDate { get; set; }
        public string description { get; set; }
    }

    public class CreateJob
    {
        public string jobName { get; set; }
        public string description { get; set; }
        public string dueDate { get; set; }
        public List<string> targetLocaleIds { get; set; }
    }

    public class UpdateJob
    {
        public string jobName { get; set; }
        public string description { get; set; }
        public string dueDate { get; set; }
    }

    public class CreateBatch
    {
        public string translationJobUid { get; set; }
        public bool authorize { get; set; }
    }

    public class BatchResponse
    {
        public string batchUid { get; set; }
    }

    public class BatchUpload
    {
        public string FilePath { get; set; }
        public string FileUri { get; set; }
        public string FileType { get; set; }
        public string LocaleIds { get; set; }
        public bool Authorize { get; set; }
        public string BatchUid { get; set; }
    }

    public class BatchUploadResult
    {
    }
}
