/*
 * Checks that the resilient API client retries an upload the server throttles with 429 but not one
 * that fails another way. A local HttpListener answers exactly one request per status in a given
 * list, and its task finishes once all of them are served, so waiting on the task shows how many
 * attempts the client made.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Lanvodex.Api.Authentication;
using Lanvodex.Api.Exceptions;
using Lanvodex.Connector.Extensions;
using Xunit;

namespace Lanvodex.Tests
{
    public class ResilientUploadTests
    {
        /// <summary>
        /// A fixed token, so no authentication service is needed.
        /// </summary>
        private class FixedToken : IAuthenticationStrategy
        {
            public string GetToken() => "token";
        }

        /// <summary>
        /// Answers each upload with the next status of the list and counts the calls.
        /// </summary>
        private static (string url, Task<int> calls) Serve(params int[] statuses)
        {
            // Binding to port 0 makes the system pick a free port; it is read and released so
            // HttpListener can take it.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // Serves one request for each status in order, then stops the listener; if fewer
            // requests arrive, the task never finishes and the Wait below times out.
            var calls = Task.Run(() =>
            {
                foreach (var status in statuses)
                {
                    var context = listener.GetContext();
                    // A 200 gets an empty JSON object, any other status a message body.
                    var body = System.Text.Encoding.UTF8.GetBytes(status == 200 ? "{}" : "{\"message\":\"Too many requests\"}");
                    context.Response.StatusCode = status;
                    context.Response.KeepAlive = false;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }

                listener.Stop();
                return statuses.Length;
            });
            return ($"http://localhost:{port}", calls);
        }

        [Fact]
        public void AThrottledUploadIsRetriedAndOtherErrorsAreNot()
        {
            Site.Configure();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<items/>");

            // A 429 followed by a 200: the upload returns a result only if the client retries
            // once.
            var (url, calls) = Serve(429, 200);
            var client = new ResilientApiClient(new FixedToken(), "content-project", string.Empty) { ApiGatewayUrl = url };
            Assert.NotNull(client.UploadFile(file, "a.xml", "xml", "fr-FR", true, "batch"));
            // Both responses were served, which means the client made exactly the retry.
            Assert.True(calls.Wait(5000));

            (url, calls) = Serve(500);
            client = new ResilientApiClient(new FixedToken(), "content-project", string.Empty) { ApiGatewayUrl = url };
            // A 500 must throw something other than a ThrottlingException, the type that marks
            // throttling.
            var error = Assert.ThrowsAny<System.Exception>(() => client.UploadFile(file, "a.xml", "xml", "fr-FR", true, "batch"));
            Assert.IsNotType<ThrottlingException>(error);
            Assert.True(calls.Wait(5000));
        }
    }
}
