// Stand-in for the CMS's web server (IIS): the listener inside the web AppDomain.
using System;
using System.Net;
using System.Threading;
using System.Web;

namespace SitecoreHost
{
    public class Bridge : MarshalByRefObject
    {
        private HttpListener listener;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(string prefix)
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                var context = this.listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)));
            }
        }
    }
}
