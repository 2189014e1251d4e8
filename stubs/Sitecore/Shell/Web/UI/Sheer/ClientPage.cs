// Stand-in for the host CMS's Sheer ClientPage: runs client pipelines, records messages, reads the posted form.
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;

namespace Sitecore.Web.UI.Sheer
{
    public class ClientPage
    {
        public ClientRequest ClientRequest
        {
            get { return new ClientRequest(); }
        }

        public ClientResponse ClientResponse
        {
            get { return new ClientResponse(); }
        }

        public ClientPipelineArgs WaitingArgs
        {
            get { return Context.Items["sc_waiting"] as ClientPipelineArgs; }
            set { Context.Items["sc_waiting"] = value; }
        }

        public void Start(object obj, string methodName, NameValueCollection parameters)
        {
            // An answer posted with the message (__RESULT) runs the method again as the postback that WaitForPostBack waits for.
            var args = new ClientPipelineArgs(obj, methodName, parameters);
            var result = this.ClientRequest.Form["__RESULT"];
            if (result != null)
            {
                args.IsPostBack = true;
                args.Result = result;
            }

            this.Run(args);
        }

        public void Continue(ClientPipelineArgs args, string result)
        {
            args.IsPostBack = true;
            args.Result = result;
            this.Run(args);
        }

        public void SendMessage(object sender, string message)
        {
            // This stub only records the message for the host to print; the real page dispatches
            // the message to its handlers and commands.
            SheerResponse.Record("message", message);
        }

        private void Run(ClientPipelineArgs args)
        {
            args.Waiting = false;
            var method = args.Target.GetType().GetMethod(args.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(ClientPipelineArgs) }, null);
            try
            {
                method.Invoke(args.Target, new object[] { args });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            this.WaitingArgs = args.Waiting ? args : null;
        }
    }

    public class ClientRequest
    {
        public NameValueCollection Form
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Request.Form : SheerResponse.RequestItem("sc_form", () => new NameValueCollection()); }
        }
    }

    public class ClientResponse
    {
        public void Refresh(System.Web.UI.Control control)
        {
            SheerResponse.Refresh(control);
        }
    }
}
