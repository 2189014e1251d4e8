/*
 * Maps each row of the TranslationQueue table to a PetaPoco entity, with Id as the primary key, so
 * that queue rows can be read and written as objects.
 */
namespace Lanvodex.Connector.Model
{
    using PetaPoco;
    using System;
    [TableName("TranslationQueue")]
    [PrimaryKey("Id")]
    public class QueuedItem
    {
        public int Id { get; set; }

        public string FileUri { get; set; }

        public string ItemId { get; set; }

        public string Path { get; set; }

        public string SourceLanguage { get; set; }

        public string SourceDatabase { get; set; }

        public string Status { get; set; }

        public string TargetLanguage { get; set; }

        public int PercentComplete { get; set; }

        public int WordCount { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public DateTime LastModified { get; set; }

        public string Revision { get; set; }

        public bool MediaContent { get; set; }

        public string LastError { get; set; }

        public bool Locked { get; set; }

        public DateTime Submitted { get; set; }

        public string SubmittedBy { get; set; }

        /// <summary>
        /// Applied is the only nullable date here, so callers must check HasValue before they read
        /// it; the other DateTime columns always hold a value.
        /// </summary>
        public DateTime? Applied { get; set; }
    }
}
