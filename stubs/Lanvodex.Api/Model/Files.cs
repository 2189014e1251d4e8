// Stand-in for the product maker's file models (only the members the connector calls).
using System;
using System.Collections.Generic;

namespace Lanvodex.Api.Model
{
    public class FileListItem
    {
        public string fileUri { get; set; }
    }

    public class FileStatus
    {
        public int totalWordCount { get; set; }
        public List<FileStatusItem> items { get; set; }
    }

    public class FileStatusItem
    {
        public string localeId { get; set; }
        public int totalStringCount { get; set; }
        public int excludedStringCount { get; set; }
        public int authorizedStringCount { get; set; }
        public int authorizedWordCount { get; set; }
        public int completedStringCount { get; set; }
    }

    public class PublishedItem
    {
        public string fileUri { get; set; }
        public string localeId { get; set; }
        public DateTime publishDate { get; set; }
    }
}
