// Stand-in for the product maker's audit record model (only the members the connector calls).
using System;
using System.Collections.Generic;

namespace Lanvodex.Api.Model
{
    public class BaseAuditLog
    {
        public string actionType { get; set; }
        public DateTime actionTime { get; set; }
        public string clientUserId { get; set; }
        public string clientUserName { get; set; }
        public string clientUserEmail { get; set; }
        public string fileUri { get; set; }
        public string envId { get; set; }
        public string sourceLocaleId { get; set; }
        public List<string> targetLocaleIds { get; set; }
        public string translationJobUid { get; set; }
        public string translationJobName { get; set; }
        public DateTime? translationJobDueDate { get; set; }
        public bool translationJobAuthorize { get; set; }
        public string batchUid { get; set; }
        public string description { get; set; }
    }
}
