// Stand-in for the CMS's web server (IIS): one HttpListener request as ASP.NET sees it.
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace SitecoreHost
{
    public class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;

        public ListenerWorkerRequest(HttpListenerContext context)
        {
            this.context = context;
            using (var memory = new MemoryStream())
            {
                // The whole body is read into memory up front, so ReadEntityBody always returns 0;
                // IIS can leave large bodies to be read in pieces.
                context.Request.InputStream.CopyTo(memory);
                this.body = memory.ToArray();
            }
        }

        public override string GetUriPath() => Uri.UnescapeDataString(this.context.Request.Url.AbsolutePath);
        public override string GetQueryString() => this.context.Request.Url.Query.TrimStart('?');
        public override string GetRawUrl() => this.context.Request.RawUrl;
        public override string GetHttpVerbName() => this.context.Request.HttpMethod;
        public override string GetHttpVersion() => "HTTP/" + this.context.Request.ProtocolVersion;
        public override string GetRemoteAddress() => this.context.Request.RemoteEndPoint.Address.ToString();
        public override int GetRemotePort() => this.context.Request.RemoteEndPoint.Port;
        public override string GetLocalAddress() => this.context.Request.LocalEndPoint.Address.ToString();
        public override int GetLocalPort() => this.context.Request.LocalEndPoint.Port;
        public override string GetServerName() => this.context.Request.Url.Host;
        public override string GetAppPath() => HttpRuntime.AppDomainAppVirtualPath;
        public override string GetAppPathTranslated() => HttpRuntime.AppDomainAppPath;
        public override string GetFilePath() => this.GetUriPath();
        public override string GetFilePathTranslated() => this.MapPath(this.GetFilePath());
        /// <summary>
        /// IIS splits trailing path info, such as /extra in /page.aspx/extra, off the file path;
        /// here the whole path is the file path.
        /// </summary>
        public override string GetPathInfo() => string.Empty;
        public override string MapPath(string virtualPath) => Path.Combine(HttpRuntime.AppDomainAppPath, virtualPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        public override byte[] GetPreloadedEntityBody() => this.body;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;
        public override string GetKnownRequestHeader(int index) => this.context.Request.Headers[GetKnownRequestHeaderName(index)];
        public override string GetUnknownRequestHeader(string name) => this.context.Request.Headers[name];

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = this.context.Request.Headers;
            var result = new string[headers.Count][];
            for (var i = 0; i < headers.Count; i++)
            {
                result[i] = new[] { headers.GetKey(i), headers.Get(i) };
            }

            return result;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.context.Response.StatusCode = statusCode;
            this.context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value) => this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value)
        {
            // These two headers from ASP.NET are dropped and HttpListener frames the body itself.
            if (name == "Content-Length" || name == "Transfer-Encoding")
            {
                return;
            }

            this.context.Response.Headers[name] = value;
        }

        public override void SendResponseFromMemory(byte[] data, int length) => this.context.Response.OutputStream.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                this.Copy(file, offset, length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
            {
                this.Copy(file, offset, length);
            }
        }

        private void Copy(FileStream file, long offset, long length)
        {
            file.Seek(offset, SeekOrigin.Begin);
            var buffer = new byte[length < 0 ? file.Length - offset : length];
            var read = file.Read(buffer, 0, buffer.Length);
            this.context.Response.OutputStream.Write(buffer, 0, read);
        }

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest() => this.context.Response.Close();
    }
}
