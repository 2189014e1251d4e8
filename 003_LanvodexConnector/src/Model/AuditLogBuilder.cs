/*
 * Gathers the fields of one audit record in public fields. The constructor fills the action, user,
 * file and item, and each With method sets one group of fields and returns the same instance, so
 * calls can be chained in any order. A repeated setter overwrites the earlier value, except
 * WithTargetLocale, which appends. The explicit cast passes the builder to the AuditLog
 * constructor to make the record.
 */
using System;
using System.Collections.Generic;

namespace Lanvodex.Connector.Model
{
    /// <summary>
    /// Collects the fields of an audit event; AuditTrail converts it to an AuditLog when it posts it.
    /// </summary>
    public class AuditLogBuilder
    {
        public string envId;
        public string actionType;
        public string clientUserId;
        public string clientUserEmail;
        public string clientUserName;
        public string fileUri;
        public string translationJobName;
        public string translationJobUid;
        public DateTime? translationJobDueDate;
        public bool translationJobAuthorize;
        public string batchUid;
        public string sourceLocaleId;
        /// <summary>
        /// Starts empty rather than null, so WithTargetLocale can add without a check, and a
        /// builder given no target locale keeps an empty list.
        /// </summary>
        public List<string> targetLocaleIds = new List<string>();
        public string description;
        /// <summary>
        /// Created here so the constructor and the With methods can set its properties in place.
        /// </summary>
        public AuditLogData clientData = new AuditLogData();

        public AuditLogBuilder(string bucketName, string actionType, string userName, string itemId, string fileUri, string path)
        {
            // The bucket name becomes the environment id of the record.
            this.envId = bucketName;
            this.actionType = actionType;
            // The single userName argument serves as both the user id and the user name;
            // clientUserEmail stays null unless the field is set directly.
            this.clientUserId = userName;
            this.clientUserName = userName;
            this.fileUri = fileUri;
            this.clientData.ItemId = itemId;
            this.clientData.Path = path;
        }

        public AuditLogBuilder WithSourceLocale(string locale)
        {
            this.sourceLocaleId = locale;
            return this;
        }

        public AuditLogBuilder WithSourceVersion(int version)
        {
            this.clientData.SourceVersion = version;
            return this;
        }

        public AuditLogBuilder WithTargetLocale(string locale)
        {
            // Appends rather than replaces, so a record for several locales takes one call per
            // locale; duplicates are not filtered, so adding "fr-FR" twice lists it twice.
            this.targetLocaleIds.Add(locale);
            return this;
        }

        public AuditLogBuilder WithTargetVersion(int version)
        {
            this.clientData.TargetVersion = version;
            return this;
        }

        /// <summary>
        /// Sets all four job fields together, so passing null for one overwrites any earlier value;
        /// the due date is not set here.
        /// </summary>
        public AuditLogBuilder WithJob(string name, string uid, bool authorized, string batchUid)
        {
            this.translationJobName = name;
            this.translationJobUid = uid;
            this.translationJobAuthorize = authorized;
            this.batchUid = batchUid;
            return this;
        }

        public AuditLogBuilder WithDescription(string description)
        {
            this.description = description;
            return this;
        }

        public AuditLogBuilder WithSource(string source)
        {
            this.clientData.Source = source;
            return this;
        }

        /// <summary>
        /// Explicit, so the conversion happens only through a written cast such as
        /// (AuditLog)builder.
        /// </summary>
        public static explicit operator AuditLog(AuditLogBuilder builder)
        {
            return new AuditLog(builder);
        }
    }
}
