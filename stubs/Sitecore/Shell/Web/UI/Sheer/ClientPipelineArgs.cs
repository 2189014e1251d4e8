// Stand-in for the host CMS's ClientPipelineArgs: the state of a method run by ClientPage.Start, re-run on postback.
using System.Collections.Specialized;

namespace Sitecore.Web.UI.Sheer
{
    public class ClientPipelineArgs
    {
        public ClientPipelineArgs(object target, string method, NameValueCollection parameters)
        {
            this.Target = target;
            this.Method = method;
            this.Parameters = parameters ?? new NameValueCollection();
        }

        public object Target { get; private set; }

        public string Method { get; private set; }

        public NameValueCollection Parameters { get; private set; }

        public bool IsPostBack { get; internal set; }

        public string Result { get; internal set; }

        public bool Waiting { get; internal set; }

        public void WaitForPostBack()
        {
            this.Waiting = true;
        }
    }
}
