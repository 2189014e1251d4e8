/*
 * Sends log messages to a remote status endpoint as JSON, one record per call. Append drops calls
 * that have no project id and hands the rest to a pool thread. There, AppendInBackground wraps the
 * message in a one-record batch, PrepareJsonPostRequest builds a POST with the body already
 * written, and the inherited GetResponse sends it. Any failure on the background thread is
 * discarded, so remote logging never throws into the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Sitecore.Diagnostics;
using Lanvodex.Api;
using Lanvodex.Api.Model;

namespace Lanvodex.Connector.Diagnostics
{
    public class CloudLogger : ApiClientBase
    {
        private const string JsonContentType = "application/json";
        private const string ChannelName = "sitecore";

        private readonly string PostStatusUrl = Sitecore.Configuration.Settings.GetSetting("Lanvodex.Connector.CloudLoggerUrl", "https://api.lanvodex.com/updates/status");

        /// <summary>
        /// Read once per process and stamped into the context of every record.
        /// </summary>
        private static string HostName = Environment.MachineName;

        public void Append(object message, string projectId, string level, Exception t = null)
        {
            // Messages logged outside any project go only to the local log, never to the remote
            // endpoint.
            if (string.IsNullOrEmpty(projectId))
            {
                return;
            }
            
            // Queued so the caller does not wait on the HTTP round trip; the thread pool does not
            // guarantee that messages arrive in the order they were logged.
            ThreadPool.QueueUserWorkItem(task => AppendInBackground(message, projectId, level, t));
        }

        private void AppendInBackground(object message, string projectId, string level, Exception t)
        {
            try
            {
                var records = new LogRecords();
                records.records = new List<LogRecord>();
                records.records.Add(new LogRecord()
                {
                    channel = ChannelName,
                    context = new LogContext() {host = HostName, projectId = projectId},
                    datetime = DateTime.UtcNow.ToString("o"),
                    level_name = level,
                    message = message.ToString() + (t != null ? Environment.NewLine + t : string.Empty)
                });
                var request = PrepareJsonPostRequest(PostStatusUrl, records);
                GetResponse(request);
            }
            catch
            {
            }
        }

        public virtual WebRequest PrepareJsonPostRequest(string url, object command)
        {
            var wr = (HttpWebRequest) WebRequest.Create(url);
            var json = JsonConvert.SerializeObject(command);
            // A string command is taken as ready-made JSON and sent as is, replacing the quoted
            // form that serialization just produced.
            if (command is string)
            {
                json = command as string;
            }
            var data = Encoding.UTF8.GetBytes(json);
            wr.Method = "POST";
            wr.ContentType = JsonContentType;
            wr.Accept = JsonContentType;
            wr.ContentLength = data.Length;

            // The body is written here, so the returned request only needs to be sent.
            using (var stream = wr.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            return wr;
        }
    }

    public class LogRecords
    {
        public List<LogRecord> records;
    }

    public class LogRecord
    {
        /// <summary>
        /// These field names are the JSON keys, because Newtonsoft.Json writes public fields under
        /// their own names.
        /// </summary>
        public string level_name;
        public string channel;
        public string datetime;
        public LogContext context;
        public string message;
    }

    public class LogContext
    {
        public string projectId;
        public string host;
    }

}
