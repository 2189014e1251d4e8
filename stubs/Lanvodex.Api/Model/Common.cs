// Stand-in for the product maker's API client models shared by its clients (only the members the connector calls).
using System.Collections.Generic;
using Newtonsoft.Json.Converters;

namespace Lanvodex.Api.Model
{
    public class ClientUid
    {
        public string client { get; set; }
        public string version { get; set; }
    }

    public class IsoDateTimeJsonConverter : IsoDateTimeConverter
    {
    }

    public class ListResult<T>
    {
        public List<T> items { get; set; }
        public int totalCount { get; set; }
    }

    public class ProjectData
    {
        public string accountUid { get; set; }
        public List<TargetLocale> targetLocales { get; set; }
    }

    public class TargetLocale
    {
        public string localeId { get; set; }
    }
}
